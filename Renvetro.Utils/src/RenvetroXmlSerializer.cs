using System.Xml.Serialization;
using System;
using System.Xml;

namespace Renvetro.Utils;

/// <summary>
/// Xml serializer for Renvetro
/// </summary>
public class RenvetroXmlSerializer: XmlSerializer
{
    /// <inheritdoc cref="XmlSerializer"/>
    public RenvetroXmlSerializer(Type type): base(type, new XmlAttributeOverrides()) { }
}
