// Stand-in for Microsoft.Office.Core.IAccessible (office.dll re-exports the MSAA IAccessible interface).
// Only the members MSAAHelper reads. C# cannot declare the COM indexed property accName, so it is a
// property returning an indexer object.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [Guid("618736E0-3C3D-11CF-810C-00AA00389B71")]
    public interface IAccessible
    {
        int accChildCount { get; }

        AccessibleNames accName { get; }

        object get_accState(object varChild);

        object get_accRole(object varChild);
    }

    /// <summary>The indexed accName property: name of the object (child id 0) or of a child.</summary>
    public sealed class AccessibleNames
    {
        private readonly Func<object, string> _getName;

        public AccessibleNames(Func<object, string> getName)
        {
            _getName = getName;
        }

        public string this[object varChild] => _getName(varChild);
    }
}
