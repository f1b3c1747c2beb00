/*
 * Writes configuration as indented XML with no declaration: a Configuration root, nested Group
 * elements for scopes, and Property elements. Each Property holds a Value, a typed value element
 * or a ValueList. Element names and text formats match what XmlImporter parses back. All output
 * goes through one XmlWriter on the owned stream, and Finish closes the root and flushes.
 */
using System;
using System.IO;
using System.Xml;

namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class XmlExporter : ConfigExporter
    {
        public XmlExporter(Stream outStream)
            : base(outStream)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = true
            };
            _Writer = XmlWriter.Create(outStream, writerSettings);
        }

        /// <summary>
        /// The writer is disposed before the base disposes the stream, so buffered output is
        /// flushed first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Writer.Dispose();
            }

            base.Dispose(disposing);
        }

        internal override void Start()
        {
            _Writer.WriteStartElement("Configuration");
        }

        internal override void EnterScope(string scopeName, string version = null)        
        {
            _Writer.WriteStartElement("Group");
            _Writer.WriteAttributeString("Name", scopeName);

            // Only versioned scopes also get TimeSaved, which is local time plus the UTC offset.
            // The custom TimeSpan format has no sign, so it is added by hand: minus 5 hours gives
            // (UTC -5:00) and plus 2 hours gives (UTC 2:00).
            if (version != null)
            {
                _Writer.WriteAttributeString("Version", version);
                var now = DateTime.Now;
                var offset = now - DateTime.UtcNow;
                var sign = offset < TimeSpan.Zero ? "-" : string.Empty;
                _Writer.WriteAttributeString("TimeSaved", string.Format("{0} (UTC {1}{2})", now, sign, offset.ToString("h\\:mm")));
            }
        }
        
        internal override void Add(string propertyName, Type propertyType, object propertyValue)
        {
            _Writer.WriteStartElement("Property");
            _Writer.WriteAttributeString("Name", propertyName);

            // Array types are wrapped in ValueList. A null array writes an empty element, which
            // XmlImporter reads back as null. An empty array writes empty text so the element is
            // not self-closed, and XmlImporter reads that back as an empty array.
            if (propertyType.IsArray)
            {
                _Writer.WriteStartElement("ValueList");
                var array = (Array)propertyValue;
                if (array != null)
                {
                    if (array.Length > 0)
                    {
                        foreach (var arrayItemValue in array)
                        {
                            WriteSingleElement(arrayItemValue);
                        }
                    }
                    else
                    {
                        _Writer.WriteValue(string.Empty);
                    }
                }
                _Writer.WriteEndElement();
            }
            else
            {
                WriteSingleElement(propertyValue);
            }

            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a Property with the Default attribute and no value; XmlImporter returns such a
        /// property as soon as it reads the start tag.
        /// </summary>
        internal override void AddDefault(string propertyName)
        {
            _Writer.WriteStartElement("Property");
            _Writer.WriteAttributeString("Name", propertyName);
            _Writer.WriteAttributeString("Default", "ValueIsDefault");
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Closes the innermost open element, which must be the Group opened by the matching
        /// EnterScope.
        /// </summary>
        internal override void ExitScope(string scopeName)
        {
            _Writer.WriteEndElement();
        }

        internal override void Finish()
        {
            // Closes the Configuration root opened by Start.
            _Writer.WriteEndElement();
            _Writer.Flush();
        }

        /// <summary>
        /// Chooses the element name and text form from the runtime type, so XmlImporter knows how
        /// to parse it. A TimeSpan uses d.hh:mm:ss.fffffff, so 1 day 2 h 3 min 4.5 s becomes
        /// 1.02:03:04.5000000.
        /// </summary>
        private void WriteSingleElement(object value)
        {
            if (value is TimeSpan)
            {
                var valueTimeSpan = (TimeSpan)value;

                _Writer.WriteStartElement("TimeSpanValue");
                _Writer.WriteValue(valueTimeSpan.ToString("d\\.hh\\:mm\\:ss\\.fffffff"));
                _Writer.WriteEndElement();
            }
            else if (value is char)
            {
                char valueChar = (char)value;

                _Writer.WriteStartElement("Value");
                _Writer.WriteValue(valueChar.ToString());
                _Writer.WriteEndElement();
            }
            else if (value is IntPtr)
            {
                IntPtr valueIntPtr = (IntPtr)value;

                _Writer.WriteStartElement("IntPtrValue");
                // The width follows the running process. XmlImporter parses with the same rule, so
                // a 64-bit value outside the int range cannot be parsed by a 32-bit reader.
                switch (IntPtr.Size)
                {
                    case 4:
                        _Writer.WriteValue(valueIntPtr.ToInt32());
                        break;

                    case 8:
                        _Writer.WriteValue(valueIntPtr.ToInt64());
                        break;

                    default:
                        throw new InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}", IntPtr.Size));
                }
                _Writer.WriteEndElement();
            }
            else if (value is UIntPtr)
            {
                UIntPtr valueUIntPtr = (UIntPtr)value;

                _Writer.WriteStartElement("UIntPtrValue");
                switch (UIntPtr.Size)
                {
                    case 4:
                        // The 32-bit unsigned value is widened to long so WriteValue receives a
                        // signed type that holds its full range.
                        _Writer.WriteValue((long)valueUIntPtr.ToUInt32());
                        break;

                    case 8:
                        _Writer.WriteValue(valueUIntPtr.ToUInt64().ToString()); // XmlWriter doesn't have built-in WriteValue for 64 bit unsigned int so send it upcast to string
                        break;

                    default:
                        throw new InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));
                }
                _Writer.WriteEndElement();
            }
            else if (value is Enum || (value != null && value.GetType().IsEnum))
            {
                _Writer.WriteStartElement("Value");
                _Writer.WriteValue(value.ToString());
                _Writer.WriteEndElement();
            }
            else if (value == null)
            {
                _Writer.WriteStartElement("Value");
                _Writer.WriteEndElement();
            }
            else
            {
                _Writer.WriteStartElement("Value");
                // Remaining types use XmlWriter's typed conversion, and XmlImporter reads their
                // text back as a string.
                _Writer.WriteValue(value);
                _Writer.WriteEndElement();
            }
        }

        private readonly XmlWriter _Writer;
    }
}
