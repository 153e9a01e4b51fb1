/*
 * Reads and writes the whole options object as one XML document, by reflection. Each property of
 * the options object becomes a child element named after it. A CustomSerializedOptions value fills
 * that element itself, and any other value is written as attributes, one per writable property.
 * Loading matches elements back to properties by name. When loading from the cloud, it skips
 * groups and properties marked NoCloud. Groups implementing IDeserializationAwareOptions are
 * wrapped in Begin/EndDeserialization calls. Elements and attributes with no matching property are
 * ignored.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using PelroZoOptions = Garvelix.PelroZo.Options;

namespace Garvelix.PelroZo
{
    internal static class XmlOptionsSerializer
    {
        public static void DeserializeOptions(Options options, Stream stream, ApplicationEnvironment environment, bool loadingFromCloud)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external entities or DTDs.
            doc.XmlResolver = null;
            doc.Load(stream);
            foreach (XmlNode child in doc.DocumentElement.ChildNodes)
            {
                // Element names are matched to instance properties, public or not. An element with
                // no matching property is skipped.
                PropertyInfo prop = options.GetType().GetProperty(child.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (prop != null)
                {
                    // The existing group object is filled in place; the options property itself is
                    // never assigned.
                    object propValue = prop.GetValue(options, null);

                    // Decides whether this group is loaded at all. During a cloud load, a group
                    // marked NoCloud keeps its local values.
                    if (OptionsClassShouldBeSerialized(propValue, loadingFromCloud))
                    {
                        IDeserializationAwareOptions hookable = propValue as IDeserializationAwareOptions;
                        // Begin runs before any value of the group changes, and End runs after the
                        // last one.
                        if (hookable != null)
                            hookable.BeginDeserialization();

                        if (propValue is CustomSerializedOptions cso)
                        {
                            cso.Deserialize(environment, child);
                        }
                        else
                        {
                            DeserializeOptions(child, propValue, loadingFromCloud);
                        }

                        if (hookable != null)
                            hookable.EndDeserialization();
                    }
                }
            }
        }

        private static bool OptionsClassShouldBeSerialized(object optionsClass, bool loadingFromCloud)
        {
            if (loadingFromCloud)
            {
                // A class-level NoCloud, as on UserWaypointVisibilityOptions, keeps the whole
                // group out of cloud loads. Outside cloud loads, every group is loaded.
                foreach (var attrib in optionsClass.GetType().CustomAttributes)
                {
                    if (attrib.AttributeType == typeof(NoCloudAttribute))
                        return false;
                }
            }

            return true;
        }

        private static void DeserializeOptions(XmlNode optionsNode, object options, bool loadingFromCloud)
        {
            foreach (PropertyDescriptor propDesc in TypeDescriptor.GetProperties(options))
            {
                // Read-only properties and properties marked DoNotSerialize are never restored,
                // and NoCloud ones are skipped during cloud loads. A missing attribute leaves the
                // current value untouched.
                if (!propDesc.IsReadOnly && ShouldSerialize(propDesc.Attributes, loadingFromCloud))
                {
                    XmlAttribute att = optionsNode.Attributes[propDesc.Name];
                    if (att != null)
                    {
                        try
                        {
                            // A null conversion result leaves the current value as it is. A
                            // conversion or setter exception is logged with the property name and
                            // raw text, and loading carries on with the next property.
                            object value = PelroZoOptions.ConvertFromString(propDesc.PropertyType, att.Value);
                            if (value != null)
                                propDesc.SetValue(options, value);
                        }
                        catch (Exception x)
                        {
                            CrashReporter.LogException(x, "Deserializing property " + options.GetType().FullName + "." + propDesc.Name + " from string \"" + att.Value + "\"");
                        }
                    }
                }
            }
        }

        private static bool ShouldSerialize(AttributeCollection customAttributes, bool loadingFromCloud)
        {
            foreach (object attrib in customAttributes)
            {
                if (attrib is DoNotSerializeAttribute)
                    return false;

                // DoNotSerialize always excludes a property. NoCloud excludes it only when
                // loadingFromCloud is true, so saving, which passes false, still writes NoCloud
                // properties.
                if (attrib is NoCloudAttribute && loadingFromCloud)
                    return false;
            }

            return true;
        }

        public static void SerializeOptions(Options options, string path, ApplicationEnvironment environment)
        {
            // Creates the folder on the first save.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                Directory.CreateDirectory(Path.GetDirectoryName(path));

            // A failed delete is ignored; FileMode.Create below replaces an existing file anyway.
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                }
            }
            // Denied access ends the save quietly with nothing written. Other I/O errors reach the
            // caller.
            try
            {
                using (Stream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    SerializeOptions(options, fs, environment);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public static void SerializeOptions(Options options, Stream stream, ApplicationEnvironment environment)
        {
            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Options");
                    // Every instance property of the options object gets an element, public or
                    // not.
                    foreach (PropertyInfo prop in options.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                    {
                        object propValue = prop.GetValue(options, null);
                        // The start element is written before the group, so a custom group writes
                        // its own children inside it.
                        writer.WriteStartElement(prop.Name);

                        if (propValue is CustomSerializedOptions cso)
                        {
                            cso.Serialize(environment, writer);
                        }
                        else
                        {
                            // Plain groups become attributes on this element.
                            SerializeOptions(writer, prop.Name, propValue);
                        }

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static void SerializeOptions(XmlTextWriter writer, string optionsName, object options)
        {
            foreach (PropertyDescriptor propDesc in TypeDescriptor.GetProperties(options))
            {
                // Uses the same filter as a local load, so what is saved matches what a local load
                // reads back. A property whose value converts to null is left out, and keeps its
                // current value on the next load.
                if (!propDesc.IsReadOnly && ShouldSerialize(propDesc.Attributes, false))
                {
                    string value = PelroZoOptions.ConvertToString(propDesc.GetValue(options));
                    if (value != null)
                    {
                        writer.WriteAttributeString(propDesc.Name, value);
                    }
                }
            }
        }
    }
}
