/*
 * Declares a nine-member enum, Label through TimeStamp, numbered zero to eight.
 */
namespace RENVETRO.Modules.Demo.XamlHelpers;
public enum ControlMetaType
{
    Label,
    String,
    List,
    Boolean,
    IpAddress,
    Enum,
    Version,
    Integer,
    TimeStamp
}
