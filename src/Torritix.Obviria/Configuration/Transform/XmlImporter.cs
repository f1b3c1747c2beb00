/*
 * Reads the XML written by XmlExporter as a sequence of ImportItem values, one per Read call,
 * advancing an XmlReader through the nodes. A stack of open elements persists between calls and
 * enforces nesting: Group under Configuration or Group, Property under Group, ValueList under
 * Property, and value elements under Property or ValueList. Read returns a ScopeItem when a Group
 * opens, is empty or closes, and a PropertyItem when a Property closes or an empty default
 * Property appears. It returns null once the input ends. Wrong nesting or an unknown element name
 * throws InvalidFormatException.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class XmlImporter : ConfigImporter
    {
        public XmlImporter(Stream inStream)
            : base(inStream)
        {
            _Reader = XmlReader.Create(inStream);
        }

        /// <summary>
        /// The reader is disposed before the base disposes the stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Reader.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each call resumes where the reader stopped. propertyItem is local, which works because
        /// nothing returns between a Property's start and end tags, so a property begun in a call
        /// is finished in that same call.
        /// </summary>
        internal override ImportItem Read()
        {
            PropertyItem propertyItem = null;

            while (_Reader.Read())
            {
                string tagName = _Reader.Name;

                switch (_Reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (tagName)
                        {
                            case "Configuration":
                                // Only non-empty elements are pushed, here and below, because only
                                // they produce an EndElement node that pops them.
                                if (!_Reader.IsEmptyElement)
                                {
                                    _ElementStack.Push(new Element(tagName));
                                }
                                break;

                            case "Group":
                                {
                                    // Peek on an empty stack throws InvalidOperationException, so
                                    // a Group outside a non-empty Configuration fails that way
                                    // rather than with InvalidFormatException.
                                    var parentElement = _ElementStack.Peek();
                                    switch (parentElement.Name)
                                    {
                                        case "Configuration":
                                        case "Group":
                                            // An empty group returns Empty without a version and
                                            // pushes nothing. A non-empty group is pushed and
                                            // returns Beginning with its Version attribute, which
                                            // is null when absent.
                                            if (_Reader.IsEmptyElement)
                                            {
                                                return new ScopeItem(_Reader.GetAttribute("Name"), ScopeOccurence.Empty);
                                            }
                                            else
                                            {
                                                _ElementStack.Push(new Element(tagName));
                                                return new ScopeItem(_Reader.GetAttribute("Name"), ScopeOccurence.Beginning, _Reader.GetAttribute("Version"));
                                            }
                                        default:
                                            throw new InvalidFormatException("Parent element of Group expected to be either Configuration or Group instead of " + parentElement.Name);
                                    }
                                }

                            case "Property":
                                {
                                    var parentElement = _ElementStack.Peek();
                                    switch (parentElement.Name)
                                    {
                                        case "Group":
                                            {
                                                // A missing Default attribute comes back as null, so
                                                // IsDefault is false.
                                                propertyItem = new PropertyItem(
                                                    _Reader.GetAttribute("Name"),
                                                    _Reader.GetAttribute("Default"));

                                                // A non-empty property is pushed, gets its value
                                                // from child elements and is returned at its end
                                                // tag. An empty default property is returned at
                                                // once, and an empty property without Default yields
                                                // no item.
                                                if (!_Reader.IsEmptyElement)
                                                {
                                                    _ElementStack.Push(new Element(tagName));
                                                }
                                                else if (propertyItem.IsDefault)
                                                {
                                                    return propertyItem;
                                                }
                                            }
                                            break;

                                        default:
                                            throw new InvalidFormatException("Parent element of Property expected to be Group instead of " + parentElement.Name);
                                    }
                                }
                                break;

                            case "ValueList":
                                {
                                    var parentElement = _ElementStack.Peek();
                                    switch (parentElement.Name)
                                    {
                                        case "Property":
                                            // <ValueList/> sets a null value, matching a null
                                            // array on export. A non-empty list pushes a
                                            // ValueElement holding an empty array, which becomes
                                            // the value if no child adds to the list.
                                            if (_Reader.IsEmptyElement)
                                            {
                                                if (propertyItem != null)
                                                {
                                                    propertyItem.SetValue(null);
                                                }
                                                else
                                                {
                                                    throw new System.InvalidOperationException("PropertyItem object is not ready for initialization");
                                                }
                                            }
                                            else
                                            {
                                                _ElementStack.Push(new ValueElement(tagName, new object[0]));
                                            }
                                            break;

                                        default:
                                            throw new InvalidFormatException("Parent element of " + tagName + " tag expected to be Property instead of " + parentElement.Name);
                                    }
                                }
                                break;

                            // The typed tags pick the parse used in the Text branch; plain Value
                            // text stays a string.
                            case "TimeSpanValue":
                                HandleValueElement<System.TimeSpan>(tagName, propertyItem);
                                break;

                            case "IntPtrValue":
                                HandleValueElement<System.IntPtr>(tagName, propertyItem);
                                break;

                            case "UIntPtrValue":
                                HandleValueElement<System.UIntPtr>(tagName, propertyItem);
                                break;

                            case "Value":
                                HandleValueElement(tagName, propertyItem);
                                break;
                            
                            default:
                                throw new InvalidFormatException("Unexpected element name '" + tagName + "'");
                        }
                        break;

                    // A text node must sit inside a value element and replaces that element's
                    // placeholder value. Parse failures surface as FormatException or
                    // OverflowException from the .NET parsers.
                    case XmlNodeType.Text:
                        {
                            var element = _ElementStack.Peek();
                            var valueElement = element as ValueElement;
                            if (valueElement != null)
                            {
                                switch (element.Name)
                                {
                                    case "TimeSpanValue":
                                        valueElement.Value = System.TimeSpan.Parse(_Reader.Value);
                                        break;

                                    case "IntPtrValue":
                                        switch (System.IntPtr.Size)
                                        {
                                            case 4:
                                                valueElement.Value = new System.IntPtr(int.Parse(_Reader.Value));
                                                break;

                                            case 8:
                                                valueElement.Value = new System.IntPtr(long.Parse(_Reader.Value));
                                                break;

                                            default:
                                                throw new System.InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}", System.IntPtr.Size));
                                        }
                                        break;
                                    
                                    case "UIntPtrValue":
                                        switch (System.UIntPtr.Size)
                                        {
                                            case 4:
                                                valueElement.Value = new System.UIntPtr(uint.Parse(_Reader.Value));
                                                break;

                                            case 8:
                                                valueElement.Value = new System.UIntPtr(ulong.Parse(_Reader.Value));
                                                break;

                                            default:
                                                throw new System.InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}", System.UIntPtr.Size));
                                        }
                                        break;
                                    
                                    case "Value":
                                        // The text is kept as the raw string.
                                        valueElement.Value = _Reader.Value;
                                        break;

                                    default:
                                        throw new InvalidFormatException("Element " + element.Name + " is not expected to have value " + _Reader.Value);
                                }
                            }
                            else
                            {
                                // Text directly inside Configuration, Group or Property lands
                                // here, because those are plain Element entries.
                                throw new System.InvalidOperationException("Current element is of type '" + element.GetType().Name + "' instead of expected ValueElement");
                            }
                        }
                        break;
                    
                    case XmlNodeType.EndElement:
                        {
                            // The pop pairs this end tag with the element pushed for its start
                            // tag.
                            var element = _ElementStack.Pop();
                            if (element.Name != tagName)
                            {
                                throw new InvalidFormatException("Start tag '" + tagName + "' does not match end tag " + element.Name);
                            }

                            switch (tagName)
                            {
                                // The loop continues, and the next reader call finds the end of
                                // input, so Read returns null.
                                case "Configuration":
                                    // Reached the end of configuration element
                                    break;

                                case "Group":
                                    // The ending item carries element.Name, which is the tag name
                                    // Group, because the stack stores tag names and not the Name
                                    // attribute.
                                    return new ScopeItem(element.Name, ScopeOccurence.Ending);

                                // A property is returned only after a value was set; a non-empty
                                // Property with no value child throws InvalidFormatException.
                                case "Property":
                                    if (propertyItem != null)
                                    {
                                        if (propertyItem.IsValid)
                                        {
                                            return propertyItem;
                                        }
                                        else
                                        {
                                            throw new InvalidFormatException(propertyItem.GetType().Name + " was not fully populated from the provided input");
                                        }
                                    }
                                    else
                                    {
                                        throw new System.InvalidOperationException("Result object was not created");
                                    }

                                case "ValueList":
                                    {
                                        var valueElement = element as ValueElement;
                                        if (valueElement != null)
                                        {
                                            if (propertyItem != null)
                                            {
                                                // The placeholder is used only when no child added
                                                // entries. <ValueList><Value>a</Value></ValueList>
                                                // already called AddValue("a") and keeps that list,
                                                // while <ValueList></ValueList> sets an empty array.
                                                if (!propertyItem.IsValid)
                                                {
                                                    propertyItem.SetValue(valueElement.Value);
                                                }
                                            }
                                            else
                                            {
                                                throw new System.InvalidOperationException("Result object was not created");
                                            }
                                        }
                                        else
                                        {
                                            throw new System.InvalidOperationException("Current element is of type '" + element.GetType().Name + "' instead of expected ValueElement");
                                        }
                                    }
                                    break;

                                case "TimeSpanValue":
                                case "IntPtrValue":
                                case "UIntPtrValue":
                                case "Value":
                                    {
                                        var valueElement = element as ValueElement;
                                        if (valueElement != null)
                                        {
                                            if (propertyItem != null)
                                            {
                                                // After the value element is popped, the top of the
                                                // stack is its parent: under Property the value is
                                                // set, under ValueList it is appended.
                                                var parentElement = _ElementStack.Peek();

                                                switch (parentElement.Name)
                                                {
                                                    case "Property":
                                                        propertyItem.SetValue(valueElement.Value);
                                                        break;

                                                    case "ValueList":
                                                        propertyItem.AddValue(valueElement.Value);
                                                        break;

                                                    default:
                                                        throw new InvalidFormatException("Parent element of " + tagName + " tag expected to be Property or ValueList instead of " + parentElement.Name);
                                                }
                                            }
                                            else
                                            {
                                                throw new System.InvalidOperationException("Result object was not created");
                                            }
                                        }
                                        else
                                        {
                                            throw new System.InvalidOperationException("Current element is of type '" + element.GetType().Name + "' instead of expected ValueElement");
                                        }
                                    }
                                    break;

                                default:
                                    throw new InvalidFormatException("Unexpected element name '" + tagName + "'");
                            }
                        }
                        break;

                    // These node types carry no configuration data and are skipped, including
                    // whitespace, comments, the declaration and CDATA sections.
                    case XmlNodeType.None:
                    case XmlNodeType.Attribute:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.EntityReference:
                    case XmlNodeType.Entity:
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Comment:
                    case XmlNodeType.Document:
                    case XmlNodeType.DocumentType:
                    case XmlNodeType.DocumentFragment:
                    case XmlNodeType.Notation:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.EndEntity:
                    case XmlNodeType.XmlDeclaration:
                        break;

                    default:
                        throw new System.ArgumentOutOfRangeException("NodeType");
                }
            }

            // Reached when the reader has no more nodes.
            return null;
        }

        /// <summary>
        /// Stack entry that records only the tag name.
        /// </summary>
        private class Element
        {
            public string Name { get; private set; }

            public Element(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Stack entry for tags that carry a value; Value starts as a placeholder and is replaced
        /// by the text node.
        /// </summary>
        private sealed class ValueElement : Element
        {
            public object Value { get; set; }

            public ValueElement(string name, object value)
                : base(name)
            {
                Value = value;
            }
        }

        /// <summary>
        /// An empty element gives default(T) at once: &lt;Value/&gt; gives null,
        /// &lt;TimeSpanValue/&gt; gives TimeSpan.Zero and &lt;IntPtrValue/&gt; gives IntPtr.Zero. A
        /// non-empty element pushes a ValueElement whose placeholder is an empty string for string
        /// and default(T) otherwise, so &lt;Value&gt;&lt;/Value&gt; with no text yields an empty
        /// string rather than null.
        /// </summary>
        private void HandleValueElement<T>(string tagName, PropertyItem propertyItem)
        {
            var parentElement = _ElementStack.Peek();

            switch (parentElement.Name)
            {
                case "Property":
                    if (_Reader.IsEmptyElement)
                    {
                        if (propertyItem != null)
                        {
                            propertyItem.SetValue(default(T));
                        }
                        else
                        {
                            throw new System.InvalidOperationException("PropertyItem object is not ready for initialization");
                        }
                    }
                    else
                    {
                        _ElementStack.Push(new ValueElement(tagName, ((typeof(T) == typeof(string)) ? string.Empty : (object)default(T))));
                    }
                    break;

                case "ValueList":
                    if (_Reader.IsEmptyElement)
                    {
                        if (propertyItem != null)
                        {
                            propertyItem.AddValue(default(T));
                        }
                        else
                        {
                            throw new System.InvalidOperationException("PropertyItem object is not ready for initialization");
                        }
                    }
                    else
                    {
                        _ElementStack.Push(new ValueElement(tagName, ((typeof(T) == typeof(string)) ? string.Empty : (object)default(T))));
                    }
                    break;

                default:
                    throw new InvalidFormatException("Parent element of " + tagName + " tag expected to be Property or ValueList instead of " + parentElement.Name);
            }
        }

        /// <summary>
        /// Plain Value elements are treated as strings.
        /// </summary>
        private void HandleValueElement(string tagName, PropertyItem propertyItem)
        {
            HandleValueElement<string>(tagName, propertyItem);
        }

        private readonly XmlReader _Reader;
        /// <summary>
        /// Persists across Read calls, so nesting is tracked over the whole document.
        /// </summary>
        private readonly Stack<Element> _ElementStack = new Stack<Element>();
    }
}
