/*
 * Exposes the add-in object, the application factory and the ribbon collection as static members
 * of Globals. Other code reads Excel through ThisAddIn.Application. ThisAddIn and Factory can each
 * be assigned only once. Ribbons is created on first read from the factory's ribbon factory, so
 * Factory must be assigned before Ribbons is read. ThisRibbonCollection only hands that ribbon
 * factory to its base class.
 */
namespace BrataTo.Excel
{
    using Microsoft.Office.Tools.Ribbon;
    using Office = Microsoft.Office.Core;
    using Excel = Microsoft.Office.Interop.Excel;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
    internal sealed partial class Globals
    {
        
        private Globals()
        {
        }

        private static ThisRibbonCollection _ThisRibbonCollection;
        /// <remarks/>
        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return global::BrataTo.Excel.Globals._ThisAddIn;
            }
            set
            {
                // Once a value is stored, any further assignment throws NotSupportedException,
                // even of the same object. Assigning null while the property is unset leaves it
                // unset, so a later assignment still succeeds.
                if ((global::BrataTo.Excel.Globals._ThisAddIn == null))
                {
                    global::BrataTo.Excel.Globals._ThisAddIn = value;
                }
                else
                {
                    throw new global::System.NotSupportedException();
                }
            }
        }
        
        /// <remarks/>
        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory
        {
            get
            {
                return global::BrataTo.Excel.Globals._factory;
            }
            set
            {
                // Same set-once rule as ThisAddIn: a second assignment throws
                // NotSupportedException.
                if ((global::BrataTo.Excel.Globals._factory == null))
                {
                    global::BrataTo.Excel.Globals._factory = value;
                }
                else
                {
                    throw new global::System.NotSupportedException();
                }
            }
        }
        
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                // The collection is built on the first read and reused afterwards. If Factory was
                // never assigned, the call on the null factory throws NullReferenceException.
                if ((global::BrataTo.Excel.Globals._ThisRibbonCollection == null))
                {
                    global::BrataTo.Excel.Globals._ThisRibbonCollection = new ThisRibbonCollection(global::BrataTo.Excel.Globals._factory.GetRibbonFactory());
                }
                return global::BrataTo.Excel.Globals._ThisRibbonCollection;
            }
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory)
        {
        }
    }
}
