/*
 * Base for option groups that write and read their own XML, instead of having the options
 * serializer map their properties onto attributes.
 */
using System.Xml;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Commonalities between option objects.
	/// </summary>
    public abstract class CustomSerializedOptions
    {
        internal abstract void Serialize(ApplicationEnvironment environment, XmlTextWriter writer);

        internal abstract void Deserialize(ApplicationEnvironment environment, XmlNode node);
	}
}
