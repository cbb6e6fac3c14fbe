/*
 * XML-serializable model of a function list: Function elements with a Name, Param children and
 * text, each looked up by name.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace WebBudget
{
	[Serializable]
	public class Functions
	{
		[XmlElement(ElementName = "Function")]
		public Function[] function;

		public WebBudget.Function this[string functionName]
		{
			get
			{
				// Returns the first function whose name matches and skips null entries; gives null
				// when nothing matches.
				foreach (Function fn in this.function)
				{
					if (fn != null && Utils.IsStringsEqual(functionName, fn.Name))
					{
						return fn;
					}
				}
				return null;
			}
		}
	}

	[Serializable]
	public class Function
	{
		[XmlAttribute]
		public string Name;
		[XmlElement(ElementName = "Param")]
		public Parameter[] Parameters;
		[XmlText]
		public string NamesParameters;

		public WebBudget.Parameter Parameter(string parametrName)
		{
			foreach (Parameter par in Parameters)
			{
				if (par != null)
				{
					// The requested name may list alternatives separated by '|', so "cDict|dict"
					// matches either one. Array order decides which parameter wins.
					foreach (string name in parametrName.Split('|'))
					{
						if (Utils.IsStringsEqual(name, par.Name))
						{
							return par;
						}
					}
				}
			}
			return null;
		}
	}

	[Serializable]
	public class Parameter
	{
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public string Type;
		[XmlElement(ElementName = "Value")]
		public string Value;
		[XmlElement(ElementName = "Rel")]
		public string Rel;
	}
}
