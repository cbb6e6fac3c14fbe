// Stand-in for AjaxPro's JavaScriptString: an [AjaxMethod] argument handed over as its JSON text.
// AjaxHandlerFactory fills it: a JSON string argument gives its text, any other value its JSON.
namespace AjaxPro
{
    public class JavaScriptString
    {
        private readonly string _value;

        public JavaScriptString(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }

        public static implicit operator string(JavaScriptString s)
        {
            return s == null ? null : s._value;
        }
    }
}
