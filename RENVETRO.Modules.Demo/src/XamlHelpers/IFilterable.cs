/*
 * Declares a contract for objects that test themselves against filter text.
 */
namespace RENVETRO.Modules.Demo.XamlHelpers;
public interface IFilterable
{
    bool MatchesFilter(string filterText);
}
