// Stand-in for AjaxPro's AjaxMethodAttribute and HttpSessionStateRequirement: marks a method
// that AjaxHandlerFactory may call from the browser, and says which session state it needs.
using System;

namespace AjaxPro
{
    /// <summary>The session state an [AjaxMethod] is given when it is called.</summary>
    public enum HttpSessionStateRequirement
    {
        None,
        Read,
        ReadWrite
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class AjaxMethodAttribute : Attribute
    {
        /// <summary>A method without a requirement gets no session.</summary>
        public AjaxMethodAttribute() : this(HttpSessionStateRequirement.None)
        {
        }

        public AjaxMethodAttribute(HttpSessionStateRequirement requireSessionState)
        {
            RequireSessionState = requireSessionState;
        }

        public HttpSessionStateRequirement RequireSessionState { get; }
    }
}
