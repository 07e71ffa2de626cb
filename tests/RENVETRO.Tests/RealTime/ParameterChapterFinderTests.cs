/*
 * Queries ParameterChapterFinder over the catalogue that ConfigProvider loads, so every expected
 * name and id comes from that catalogue's content. It covers chapter lookup by parameter name,
 * chapter and parameter lists per model, parameter ids, and RTDS groups. Chapter and group names
 * are passed in lower case here ("basic setup", "currents") and still match. The last test pins
 * the empty answers for unknown input.
 */
using RENVETRO.ConfigService;
using RENVETRO.RealTimeEngine;

namespace RENVETRO.Tests.RealTime;

public class ParameterChapterFinderTests
{
    // The finder as the desktop program joins it: over the catalogue file shipped with RENVETRO.ConfigService.
    private static readonly ParameterChapterFinder Finder = new(new ConfigProvider());

    [Fact]
    public void FindsTheChapterOfAParameter()
    {
        Assert.Equal("Basic Setup", Finder.FindChapterNameByParameter("EM235", "pq option"));
        Assert.Equal("Currents", Finder.FindChapterNameByParameter("PM130P", "I2 current"));
    }

    [Fact]
    public void ListsChapterNamesAndAChaptersParameters()
    {
        // The list is compared as an ordered sequence, so the catalogue's chapter order is part of
        // the expectation.
        Assert.Equal(["Device Identification", "Basic Setup", "Voltage inputs", "Current inputs", "Communication", "Voltages", "Currents"], Finder.GetAllChapterNames("PM130P"));
        Assert.Equal(["PT ratio (primary to secondary ratio)", "Number of energy decimal places"],
            Finder.GetParametersForChapter("PM130P", "basic setup").Select(p => p.ParameterName));
    }

    [Fact]
    public void TellsWhetherAParameterIdExistsForAModel()
    {
        Assert.True(Finder.ParameterExistsForModel("EM235", "301"));
    }

    [Fact]
    public void GivesTheDisplayNameOfAParameterId()
    {
        Assert.Equal("Total power factor", Finder.GetParameterDisplayName("EM235", "302"));
    }

    [Fact]
    public void ListsTheRtdsGroupsAndAGroupsParameters()
    {
        Assert.Equal(["Voltages", "Currents", "Power"], Finder.GetRtdsGroups().Select(g => g.Name));
        Assert.Equal(["201", "202", "203"], Finder.GetRtdsGroupParameters("EM235", "currents").Select(p => p.ParameterId));
        // A model with no parameters in an existing group gives an empty list, not an error.
        Assert.Empty(Finder.GetRtdsGroupParameters("PM130P", "Power"));
    }

    [Fact]
    public void UnknownNamesAndModelsGiveTheContractsEmptyAnswers()
    {
        // Unknown input never throws: a chapter name comes back as an empty string and a parameter
        // as null, lists come back empty and existence as false. A display name falls back to the
        // id itself, as "999" shows.
        Assert.Equal(string.Empty, Finder.FindChapterNameByParameter("EM235", "No such parameter"));
        Assert.Null(Finder.FindParameter("XX1", "V1 voltage"));
        Assert.Empty(Finder.GetAllChapterNames("XX1"));
        Assert.Empty(Finder.GetParametersForChapter("EM235", "No such chapter"));
        Assert.False(Finder.ParameterExistsForModel("XX1", "101"));
        Assert.Equal("999", Finder.GetParameterDisplayName("EM235", "999"));
        Assert.Empty(Finder.GetRtdsGroupParameters("XX1", "Voltages"));
    }
}
