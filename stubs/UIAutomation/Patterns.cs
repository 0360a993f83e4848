// Stand-in for Windows UI Automation (System.Windows.Automation): the control patterns, whose
// actions are carried out in the program that serves the element.
namespace System.Windows.Automation
{
    public sealed class AutomationPattern
    {
        internal readonly Func<AutomationElement, object> _Create;

        internal AutomationPattern(Func<AutomationElement, object> create)
        {
            _Create = create;
        }

        // the pattern that the program calls by this name
        internal static AutomationPattern Named(string name)
        {
            switch (name)
            {
                case "Value": return ValuePattern.Pattern;
                case "Invoke": return InvokePattern.Pattern;
                case "SelectionItem": return SelectionItemPattern.Pattern;
                case "ExpandCollapse": return ExpandCollapsePattern.Pattern;
                default: throw new InvalidOperationException("Unknown pattern " + name);
            }
        }
    }

    // what the patterns share: the element whose actions they carry out
    public abstract class BasePattern
    {
        internal readonly AutomationElement _Element;

        internal BasePattern(AutomationElement element)
        {
            _Element = element;
        }
    }

    /// <summary>
    /// This stub gives no Current, so a value can't be read back through this pattern as it can
    /// with UI Automation's ValuePattern.
    /// </summary>
    public sealed class ValuePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(e => new ValuePattern(e));

        private ValuePattern(AutomationElement element)
            : base(element)
        {
        }

        public void SetValue(string value)
        {
            _Element.Do("SetValue", value);
        }
    }

    public sealed class InvokePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(e => new InvokePattern(e));

        private InvokePattern(AutomationElement element)
            : base(element)
        {
        }

        public void Invoke()
        {
            _Element.Do("Invoke", null);
        }
    }

    public sealed class SelectionItemPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(e => new SelectionItemPattern(e));

        private SelectionItemPattern(AutomationElement element)
            : base(element)
        {
        }

        public void Select()
        {
            _Element.Do("Select", null);
        }

        public void AddToSelection()
        {
            _Element.Do("AddToSelection", null);
        }
    }

    /// <summary>
    /// This stub has Collapse only, with no Expand or expand state; a menu item's drop-down is
    /// opened through Invoke instead.
    /// </summary>
    public sealed class ExpandCollapsePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(e => new ExpandCollapsePattern(e));

        private ExpandCollapsePattern(AutomationElement element)
            : base(element)
        {
        }

        public void Collapse()
        {
            _Element.Do("Collapse", null);
        }
    }
}
