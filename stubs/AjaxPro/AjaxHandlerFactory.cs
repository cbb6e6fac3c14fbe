// Stand-in for AjaxPro's handler factory behind ajaxpro/*.ashx (registered in web.config).
// The path names the type: ajaxpro/<Type full name>,<Assembly name>.ashx.
// GET answers a small client proxy script for the type's [AjaxMethod]s.
// POST calls the [AjaxMethod] named by the X-AjaxPro-Method header with the arguments of the
// JSON body (an object of named arguments, matched to parameter names), under the session state
// that its attribute asks for, and answers {"value":...} or {"error":{"Message":...,"Type":...}}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AjaxPro
{
    public class AjaxHandlerFactory : IHttpHandlerFactory
    {
        public const string MethodHeader = "X-AjaxPro-Method";

        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            Type type = FindType(context.Request.FilePath);
            if (string.Equals(requestType, "GET", StringComparison.OrdinalIgnoreCase))
                return new ScriptHandler(type);

            AjaxCall call = new AjaxCall { Type = type };
            try
            {
                if (type == null)
                    throw new HttpException(404, "Тип не найден: " + context.Request.FilePath);
                string methodName = context.Request.Headers[MethodHeader];
                if (string.IsNullOrEmpty(methodName))
                    throw new ArgumentException("Не задан заголовок " + MethodHeader + ".");
                call.Arguments = ReadBody(context.Request);
                call.Method = ChooseMethod(type, methodName, call.Arguments);
                if (call.Method == null)
                    throw new MissingMethodException(type.FullName, methodName);
            }
            catch (Exception ex)
            {
                call.Error = ex;
                return new AjaxCallHandler(call);
            }

            AjaxMethodAttribute attribute = (AjaxMethodAttribute)call.Method.GetCustomAttributes(typeof(AjaxMethodAttribute), true)[0];
            switch (attribute.RequireSessionState)
            {
                case HttpSessionStateRequirement.ReadWrite:
                    return new AjaxCallHandlerWithSession(call);
                case HttpSessionStateRequirement.Read:
                    return new AjaxCallHandlerWithReadOnlySession(call);
                default:
                    return new AjaxCallHandler(call);
            }
        }

        public void ReleaseHandler(IHttpHandler handler)
        {
        }

        /// <summary>Finds the type named by the file name of ajaxpro/Namespace.Type,Assembly.ashx.</summary>
        internal static Type FindType(string path)
        {
            string name = VirtualPathUtility.GetFileName(path) ?? "";
            if (name.EndsWith(".ashx", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - ".ashx".Length);
            int comma = name.LastIndexOf(',');
            string typeName = comma < 0 ? name : name.Substring(0, comma).Trim();
            string assemblyName = comma < 0 ? null : name.Substring(comma + 1).Trim();
            if (typeName.Length == 0)
                return null;

            Type type = null;
            if (assemblyName != null)
            {
                try { type = Type.GetType(typeName + ", " + assemblyName, false); }
                catch (Exception) { type = null; }
            }
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assemblyName != null && assembly.GetName().Name != assemblyName)
                        continue;
                    type = assembly.GetType(typeName, false);
                    if (type != null)
                        break;
                }
            }
            return type;
        }

        /// <summary>
        /// The request body as JSON: an object of named arguments, or an array of them in order. A
        /// browser's script sends it in UTF-8 whatever the site's request encoding.
        /// </summary>
        private static JToken ReadBody(HttpRequest request)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            if (body.Trim().Length == 0)
                return new JObject();
            using (JsonTextReader json = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(json);
        }

        internal static IEnumerable<MethodInfo> AjaxMethods(Type type)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                       .Where(m => m.IsDefined(typeof(AjaxMethodAttribute), true));
        }

        /// <summary>Of the [AjaxMethod]s of that name, the one whose parameters the arguments fit best.</summary>
        private static MethodInfo ChooseMethod(Type type, string name, JToken arguments)
        {
            List<MethodInfo> candidates = AjaxMethods(type).Where(m => m.Name == name).ToList();
            if (candidates.Count == 0)
                candidates = AjaxMethods(type).Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (candidates.Count <= 1)
                return candidates.FirstOrDefault();

            if (arguments is JArray array)
                return candidates.FirstOrDefault(m => m.GetParameters().Length == array.Count) ?? candidates[0];

            JObject named = arguments as JObject ?? new JObject();
            return candidates
                .OrderByDescending(m => m.GetParameters().Count(p => FindArgument(named, p.Name) != null))
                .ThenBy(m => m.GetParameters().Length)
                .First();
        }

        internal static JToken FindArgument(JObject arguments, string name)
        {
            JToken token = arguments[name];
            if (token == null)
            {
                JProperty property = arguments.Properties()
                    .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                token = property == null ? null : property.Value;
            }
            return token;
        }
    }

    internal class AjaxCall
    {
        public Type Type;
        public MethodInfo Method;
        public JToken Arguments;
        public Exception Error;
    }

    /// <summary>Calls the method chosen by the factory and answers its result or its exception as JSON.</summary>
    internal class AjaxCallHandler : IHttpHandler
    {
        // Reads arguments; unlike the answers' settings it lets a conversion error through.
        private static readonly JsonSerializer Reader = JsonSerializer.Create(new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        private readonly AjaxCall _call;

        public AjaxCallHandler(AjaxCall call)
        {
            _call = call;
        }

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            string answer;
            try
            {
                if (_call.Error != null)
                    throw _call.Error;
                object target = _call.Method.IsStatic ? null : Activator.CreateInstance(_call.Type, true);
                object result = _call.Method.Invoke(target, BindArguments(_call.Method, _call.Arguments));
                answer = JavaScriptSerializer.Serialize(new { value = result });
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                answer = JavaScriptSerializer.Serialize(new { error = new { Message = ex.Message, Type = ex.GetType().FullName } });
            }

            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(answer);
        }

        private static object[] BindArguments(MethodInfo method, JToken arguments)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            JObject named = arguments as JObject;
            JArray ordered = arguments as JArray;
            for (int i = 0; i < parameters.Length; i++)
            {
                JToken token = named != null ? AjaxHandlerFactory.FindArgument(named, parameters[i].Name)
                             : ordered != null && i < ordered.Count ? ordered[i]
                             : null;
                try
                {
                    values[i] = ToArgument(token, parameters[i].ParameterType);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(string.Format("Аргумент {0} не приводится к {1}: {2}",
                        parameters[i].Name, parameters[i].ParameterType.Name, ex.Message), parameters[i].Name, ex);
                }
            }
            return values;
        }

        private static object ToArgument(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(JavaScriptString))
                return new JavaScriptString(token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None));
            if (type == typeof(object))
                return Plain(token);
            if (type == typeof(ArrayList))
            {
                ArrayList list = new ArrayList();
                foreach (JToken item in AsArray(token))
                    list.Add(Plain(item));
                return list;
            }
            if (type.IsArray)
            {
                JArray items = AsArray(token);
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(ToArgument(items[i], elementType), i);
                return array;
            }
            return token.ToObject(type, Reader);
        }

        private static JArray AsArray(JToken token)
        {
            return token as JArray ?? new JArray(token);
        }

        /// <summary>A JSON value as a plain .NET one: numbers, strings, booleans, ArrayList, Dictionary.</summary>
        private static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        dictionary[property.Name] = Plain(property.Value);
                    return dictionary;
                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken item in token)
                        list.Add(Plain(item));
                    return list;
                case JTokenType.Integer:
                    long number = (long)token;
                    return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    internal class AjaxCallHandlerWithSession : AjaxCallHandler, IRequiresSessionState
    {
        public AjaxCallHandlerWithSession(AjaxCall call) : base(call) { }
    }

    internal class AjaxCallHandlerWithReadOnlySession : AjaxCallHandler, IReadOnlySessionState
    {
        public AjaxCallHandlerWithReadOnlySession(AjaxCall call) : base(call) { }
    }

    /// <summary>
    /// The client proxy for a GET of the .ashx: an object named by the type's full name with one
    /// function a method, Namespace.Type.Method(arg1, ..., callback, context). With a callback the
    /// call is asynchronous and the callback gets the answer; without one the answer is returned.
    /// The answer has value or error, as the POST gives them.
    /// </summary>
    internal class ScriptHandler : IHttpHandler
    {
        private const string Core =
@"if (!window.AjaxProStub) window.AjaxProStub = {
  invoke: function (url, method, args, callback, context) {
    var x = new XMLHttpRequest(), async = typeof callback == 'function';
    x.open('POST', url, async);
    x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
    x.setRequestHeader('X-AjaxPro-Method', method);
    function answer() {
      var r;
      try { r = JSON.parse(x.responseText); }
      catch (e) { r = { error: { Message: x.responseText || x.statusText, Type: 'HttpError' } }; }
      r.context = context; r.request = x;
      return r;
    }
    if (async) x.onreadystatechange = function () { if (x.readyState == 4) callback(answer()); };
    x.send(JSON.stringify(args));
    return async ? x : answer();
  },
  register: function (name, url, methods) {
    var parts = name.split('.'), o = window;
    for (var i = 0; i < parts.length; i++) o = o[parts[i]] = o[parts[i]] || {};
    for (var m in methods) (function (m, names) {
      o[m] = function () {
        var args = {};
        for (var i = 0; i < names.length; i++) args[names[i]] = arguments[i];
        return AjaxProStub.invoke(url, m, args, arguments[names.length], arguments[names.length + 1]);
      };
    })(m, methods[m]);
  }
};
";
        private readonly Type _type;

        public ScriptHandler(Type type)
        {
            _type = type;
        }

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            if (_type == null)
                throw new HttpException(404, "Тип не найден: " + context.Request.FilePath);

            Dictionary<string, string[]> methods = new Dictionary<string, string[]>();
            foreach (MethodInfo method in AjaxHandlerFactory.AjaxMethods(_type))
            {
                string[] names = method.GetParameters().Select(p => p.Name).ToArray();
                if (!methods.ContainsKey(method.Name) || methods[method.Name].Length < names.Length)
                    methods[method.Name] = names;
            }

            context.Response.ContentType = "text/javascript; charset=utf-8";
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(Core);
            context.Response.Write(string.Format("AjaxProStub.register({0}, {1}, {2});\n",
                JsonConvert.SerializeObject(_type.FullName.Replace('+', '.')),
                JsonConvert.SerializeObject(Utility.GetUrl(_type)),
                JsonConvert.SerializeObject(methods)));
        }
    }
}
