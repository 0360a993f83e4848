// Stand-in for Windows UI Automation (System.Windows.Automation): the scopes, properties, control
// types, conditions and cache requests that its callers hand to AutomationElement.
using System.Collections.Generic;

namespace System.Windows.Automation
{
    [Flags]
    public enum TreeScope
    {
        Element = 1,
        Children = 2,
        Descendants = 4
    }

    public sealed class AutomationProperty
    {
        internal readonly string _Name;

        internal AutomationProperty(string name)
        {
            _Name = name;
        }
    }

    public sealed class ControlType
    {
        private static readonly Dictionary<string, ControlType> _Types = new Dictionary<string, ControlType>();

        public static readonly ControlType List = Named("List");
        public static readonly ControlType ListItem = Named("ListItem");

        // one instance a name, so that types compare by reference
        internal static ControlType Named(string name)
        {
            lock (_Types)
            {
                if (!_Types.ContainsKey(name))
                {
                    _Types[name] = new ControlType();
                }
                return _Types[name];
            }
        }
    }

    public abstract class Condition
    {
        internal abstract bool _Matches(AutomationElement element);
    }

    // equality of one property, read from the element's line as it was found
    public sealed class PropertyCondition : Condition
    {
        private readonly AutomationProperty m_Property;
        private readonly object m_Value;

        public PropertyCondition(AutomationProperty property, object value)
        {
            m_Property = property;
            m_Value = value;
        }

        internal override bool _Matches(AutomationElement element)
        {
            return Equals(element.Value(m_Property), m_Value);
        }
    }

    public sealed class CacheRequest
    {
        // the request activated on this thread, if any
        [ThreadStatic]
        internal static CacheRequest _Current;

        internal readonly List<AutomationProperty> _Properties = new List<AutomationProperty>();

        public TreeScope TreeScope { get; set; } = TreeScope.Element;

        public void Add(AutomationProperty property)
        {
            _Properties.Add(property);
        }

        public IDisposable Activate()
        {
            return new Activation(this);
        }

        // ends the activation when disposed, bringing back the request active before it
        private sealed class Activation : IDisposable
        {
            private readonly CacheRequest m_Previous = _Current;

            internal Activation(CacheRequest request)
            {
                _Current = request;
            }

            public void Dispose()
            {
                _Current = m_Previous;
            }
        }
    }
}
