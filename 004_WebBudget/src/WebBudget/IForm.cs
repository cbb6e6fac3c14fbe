/*
 * Contract for a form object, with read-only schema, controls, link, code and mode, and settable
 * data, toolbar and VarLink. Its methods draw the form into a web control container, fill it,
 * cache its data and save one control's value.
 */
using System.Collections.Generic;

namespace WebBudget {
	public interface IForm {
		FormSchema Schema { get; }
		FormData Data { get; set; }
		FormControls Controls { get; }
		ExtToolBar extToolBar { get; set; }
		string Link { get; }
		string VarLink { get; set; }
		string Code { get; }
		string Mode { get; }
		List<string> SumAttributes { get; }
		DocumentModel GetDocumentModel();
		void CacheData();
		void CorrectDocumentStamValue();
		void Draw(System.Web.UI.Control container);
		void Fill();
		void SaveNoGridOneControl(string objCode, string text, object value);
	}
}
