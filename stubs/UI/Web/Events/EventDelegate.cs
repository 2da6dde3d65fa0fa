// Working replacement of the platform framework (stubs/, see README): the callback of a closed window.
using Welririx.Core;

namespace Welririx.UI.Web.Events
{
    /// <summary>Called with the values a child window closes with.</summary>
    public delegate Result EventDelegate(params object[] args);
}
