// Stand-in for Windows UI Automation (System.Windows.Automation): an element is a live window or
// control of a program that serves its windows (see ProgramLink), read from that program when asked.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Automation
{
    public sealed class AutomationElement
    {
        public static readonly AutomationProperty NameProperty = new AutomationProperty("Name");
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty("AutomationId");
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty("ControlType");

        // the program's port, 0 for the root, and the element's line: ID, ControlType, AutomationId,
        // Name, Patterns
        private readonly int m_Port;
        private string[] m_Fields;

        // what an activated CacheRequest took when the element was found
        private Dictionary<AutomationProperty, object> m_CachedValues;
        private AutomationElementCollection m_CachedChildren;
        private AutomationElement m_CachedParent;

        private AutomationElement(int port, string line)
        {
            m_Port = port;
            m_Fields = line.Split('\t');
        }

        // the desktop: its children are the top-level windows of every program that serves them
        public static AutomationElement RootElement
        {
            get { return new AutomationElement(0, "0\tPane\t\t\t"); }
        }

        public AutomationElementInformation Current
        {
            get { return new AutomationElementInformation(this, false); }
        }

        public AutomationElementInformation Cached
        {
            get { return new AutomationElementInformation(this, true); }
        }

        public AutomationElementCollection CachedChildren
        {
            get
            {
                if (m_CachedChildren == null)
                {
                    throw new InvalidOperationException("Children were not cached");
                }
                return m_CachedChildren;
            }
        }

        public AutomationElement CachedParent
        {
            get { return m_CachedParent; }
        }

        public AutomationElement FindFirst(TreeScope scope, Condition condition)
        {
            var found = new List<AutomationElement>();
            Find(scope, condition, found, true);
            return found.Count == 0 ? null : found[0];
        }

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            var found = new List<AutomationElement>();
            Find(scope, condition, found, false);
            return new AutomationElementCollection(found);
        }

        public object GetCurrentPropertyValue(AutomationProperty property)
        {
            Refresh();
            return Value(property);
        }

        // null where the element does not support the pattern
        public object GetCurrentPattern(AutomationPattern pattern)
        {
            // Unlike UI Automation, whose GetCurrentPattern throws InvalidOperationException for a
            // pattern the element does not support, this stub gives null, and TryGetCurrentPattern
            // relies on that null.
            return GetSupportedPatterns().Contains(pattern) ? pattern._Create(this) : null;
        }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = GetCurrentPattern(pattern);
            return patternObject != null;
        }

        public AutomationPattern[] GetSupportedPatterns()
        {
            Refresh();
            return m_Fields[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(AutomationPattern.Named).ToArray();
        }

        // carries out a pattern's action in the program
        internal void Do(string action, string text)
        {
            string request = "do " + m_Fields[0] + " " + action;
            if (text != null)
            {
                // Tabs and line breaks become spaces here, so SetValue("a\nb") sets "a b", while
                // UI Automation hands the text over as it is.
                request += " " + text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
            }
            ProgramLink.Ask(m_Port, request);
        }

        internal object Value(AutomationProperty property)
        {
            if (property == ControlTypeProperty)
            {
                return ControlType.Named(m_Fields[1]);
            }
            return property == AutomationIdProperty ? m_Fields[2] : m_Fields[3];
        }

        internal object CachedValue(AutomationProperty property)
        {
            if (m_CachedValues == null || !m_CachedValues.ContainsKey(property))
            {
                throw new InvalidOperationException(property._Name + " was not cached");
            }
            return m_CachedValues[property];
        }

        internal void Refresh()
        {
            if (m_Port != 0)
            {
                // Once the program has ended, the connection is refused and a SocketException
                // comes out of here, where UI Automation throws ElementNotAvailableException; an
                // error that the program answers comes out as InvalidOperationException.
                m_Fields = ProgramLink.Ask(m_Port, "element " + m_Fields[0])[0].Split('\t');
            }
        }

        private List<AutomationElement> Children()
        {
            if (m_Port == 0)
            {
                return ProgramLink.TopLevelWindows().Select(w => new AutomationElement(w.Key, w.Value)).ToList();
            }
            return ProgramLink.Ask(m_Port, "children " + m_Fields[0]).Select(l => new AutomationElement(m_Port, l)).ToList();
        }

        // depth first, in the program's order; what is found is cached under an activated request
        private void Find(TreeScope scope, Condition condition, List<AutomationElement> found, bool firstOnly)
        {
            if ((scope & TreeScope.Element) != 0 && condition._Matches(this))
            {
                found.Add(CacheRequest._Current == null ? this : Cache(CacheRequest._Current, null, true));
            }
            if ((scope & (TreeScope.Children | TreeScope.Descendants)) == 0)
            {
                return;
            }
            foreach (AutomationElement child in Children())
            {
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
                child.Find(TreeScope.Element | (scope & TreeScope.Descendants), condition, found, firstOnly);
            }
        }

        private AutomationElement Cache(CacheRequest request, AutomationElement parent, bool withChildren)
        {
            m_CachedValues = request._Properties.ToDictionary(p => p, Value);
            m_CachedParent = parent;
            // Children are cached one level deep only, and never their own children, while UI
            // Automation caches the whole subtree when the request's scope holds Descendants.
            if (withChildren && (request.TreeScope & TreeScope.Children) != 0)
            {
                m_CachedChildren = new AutomationElementCollection(Children().Select(c => c.Cache(request, this, false)).ToList());
            }
            return this;
        }
    }

    // the element's properties, read from the program at the time of the call or from the cache
    public sealed class AutomationElementInformation
    {
        private readonly AutomationElement m_Element;
        private readonly bool m_Cached;

        internal AutomationElementInformation(AutomationElement element, bool cached)
        {
            m_Element = element;
            m_Cached = cached;
        }

        public string Name
        {
            get { return (string)Read(AutomationElement.NameProperty); }
        }

        public string AutomationId
        {
            get { return (string)Read(AutomationElement.AutomationIdProperty); }
        }

        private object Read(AutomationProperty property)
        {
            if (m_Cached)
            {
                return m_Element.CachedValue(property);
            }
            m_Element.Refresh();
            return m_Element.Value(property);
        }
    }

    /// <summary>
    /// This stub's collection has no Count, unlike UI Automation's, so callers can only index it or
    /// enumerate it.
    /// </summary>
    public sealed class AutomationElementCollection : IEnumerable
    {
        private readonly List<AutomationElement> m_Elements;

        internal AutomationElementCollection(List<AutomationElement> elements)
        {
            m_Elements = elements;
        }

        public AutomationElement this[int index]
        {
            get { return m_Elements[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Elements.GetEnumerator();
        }
    }
}
