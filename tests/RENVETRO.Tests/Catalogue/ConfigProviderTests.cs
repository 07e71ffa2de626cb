/*
 * Checks the shipped meter catalogue through one ConfigProvider that every test shares, so none of
 * them may change it. Lookups are tested in layers: models, then views and chapters, then
 * parameters by exact or loose name, then function options, endpoint parameters and forbidden
 * registers. RegisterMapHoldsTogether walks every parameter of every model, plus the FileTransfer
 * model, to check register spans against each other. The last theory builds providers from
 * malformed temporary files and expects ConfigSchemaException from the constructor.
 */
using RENVETRO.ConfigService;
using RENVETRO.DataModels.DB;

namespace RENVETRO.Tests.Catalogue;

public class ConfigProviderTests
{
    // The catalogue file shipped with RENVETRO.ConfigService, copied beside the test assembly.
    private static readonly ConfigProvider Catalogue = new();

    [Fact]
    public void ListsTheMeterModels()
    {
        // The model list is sorted before comparing, so its own order is not pinned. Enumerating
        // the provider itself must follow catalogue order, with PM130P first.
        Assert.Equal(["EM235", "PM130P"], Catalogue.GetModelsList().Order());
        Assert.Equal(["PM130P", "EM235"], Catalogue.Select(m => m.Name));
    }

    [Fact]
    public void FindsAParameterByExactName()
    {
        // The model is given in lower case, so the model lookup must ignore case while the
        // parameter name matches exactly.
        var p = Catalogue.GetParameterByName("em235", "PT ratio (primary to secondary ratio)");

        Assert.Equal((2000L, 2000L, "System.UInt16", "0.1", "Basic Setup"), (p.StartRegister, p.EndRegister, p.ParameterValType, p.Unit, p.ChapterName));
        Assert.Equal((1d, 6500d), p.Range);
        // A name the model lacks gives null rather than an exception.
        Assert.Null(Catalogue.GetParameterByName("PM130P", "First day of the week"));
    }

    [Theory]
    [InlineData("device SERIAL number", "Device serial number")]
    [InlineData("Device-model-name", "Device model name")]
    [InlineData("pt ratio", "PT ratio (primary to secondary ratio)")]
    [InlineData("memory", null)]
    public void MapsALooseNameToTheExactOne(string loose, string? exact)
    {
        // The "memory" case is looked up in FileTransfer, whose memory chapter holds four similar
        // names, and must give null. The other cases show that case, hyphens and a trailing part
        // ("pt ratio") are tolerated.
        var model = loose.Contains("memory", StringComparison.OrdinalIgnoreCase) ? "FileTransfer" : "EM235";
        Assert.Equal(exact, Catalogue.GetExactParameterName(loose, model));
    }

    [Fact]
    public void ListsAViewsChaptersAndParameters()
    {
        Assert.Equal(["Device Identification", "IEEE 519"], Catalogue.GetViewChaptersList("EM235").Select(c => c.Name));
        // Chapters and parameters come back in catalogue order, not sorted; "Memory size 64"
        // precedes "Memory size".
        Assert.Equal(["Memory size 64", "Free memory 64", "Memory size", "Free memory"],
            Catalogue.GetChapterParameters("FileTransfer", "Basic", "Memory Status Registers").Select(p => p.ParameterName));

        var pairs = Catalogue.GetAllViewParametersWithChapter("PM130P", "TransformerCorrections").ToList();
        Assert.Equal(12, pairs.Count);
        // Each chapter in a pair must be the one named by its parameter's ChapterName.
        Assert.All(pairs, pair => Assert.Equal(pair.chapter.Name, pair.parameter.ChapterName));
        // The type returned here is the function name that GetFunctionOptionsList takes as its
        // key.
        Assert.Equal("PQoption", Catalogue.GetParameterType("EM235", "GeneralSetup", "PQ option"));
        pairs = Catalogue.GetAllViewParametersWithChapter("EM235", "GeneralSetup").ToList();
        // The last parameter of the view belongs to exactly one chapter.
        Assert.Equal(["Basic Setup"], Catalogue.GetChaptersBelonging2Parameter("EM235", pairs[^1].parameter));
    }

    [Fact]
    public void GivesFunctionOptionsAndTheirIndex()
    {
        var option = Catalogue.GetFunctionOptionsList("PQoption", "EM235").Single(o => o.Value == "EN50160:2022");

        // FunctionItemIndex is the key used by GetFunction and GetFunctionAsDict, so option 1
        // appears at [1].
        Assert.Equal(1, option.FunctionItemIndex);
        // The function name is matched without regard to case.
        Assert.Equal("EN50160:2022", Catalogue.GetFunction("pqoption", "EM235")[1]?.Value);
        Assert.Equal("EN50160", Catalogue.GetFunctionAsDict("PQoption", "EM235")[0]);
        // A model without that function gives null, and so does a plain type such as "numeric"
        // that has no options.
        Assert.Null(Catalogue.GetFunction("PQoption", "PM130P"));
        Assert.Null(Catalogue.GetFunctionOptionsList("numeric", "EM235"));
    }

    [Fact]
    public void GivesTheCommunicationParametersOfAModel()
    {
        // The tuple deconstructs in the order of the names listed below: address first, CTS mode
        // eighth and model name last.
        var (tcpAddress, _, _, communicationType, _, _, _, cts, _, model) = Catalogue.GetEndpointParameters("PM130P");

        Assert.Equal(["TCP address", "TCP port", "Device ID", "Communication type", "Serial port", "Baud rate", "Data format", "CTS mode", "RTS mode", "Device model name"],
            Catalogue.GetEndpointParameters("EM235").EnumerateEachParameter().Select(p => p.ParameterName));
        Assert.Equal(("IpV4", "BULL"), (tcpAddress!.DataMetaType, cts!.DataMetaType));
        // The endpoint parameters are the catalogue's own instances, not copies.
        Assert.Same(Catalogue.GetParameterByName("PM130P", "Communication type"), communicationType);
        Assert.Equal(1000L, model!.StartRegister);
    }

    [Fact]
    public void GivesTheForbiddenRegisters()
    {
        // The set's order is unspecified, so it is sorted and cast to int to compare with the int
        // literals.
        Assert.Equal([1018, 2004, 2164], Catalogue.GetForbiddenRegistersSet("EM235").Order().Select(r => (int)r));
        // A null model gives null rather than throwing.
        Assert.Null(Catalogue.GetForbiddenRegistersSet(null!));
    }

    // ParameterProvider reads PM130P's name and serial registers from every meter, writes the password at 44378-44379
    // and splits reads at forbidden registers; StackWords needs spans that fit the value type.
    [Fact]
    public void RegisterMapHoldsTogether()
    {
        // Register count per value type, one 16-bit register per word; types missing from this
        // table, such as strings, may span any length.
        var words = new Dictionary<string, long> { ["System.UInt16"] = 1, ["System.UInt32"] = 2, ["System.UInt64"] = 4 };
        foreach (var name in Catalogue.GetModelsList().Append("FileTransfer"))
        {
            var registered = Catalogue.GetViewList(name).SelectMany(v => v.Chapters).SelectMany(c => c.Parameters)
                .Where(p => p.StartRegister is not null).OrderBy(p => p.StartRegister).ToList();
            var forbidden = Catalogue.GetForbiddenRegistersSet(name);
            Assert.All(registered, p =>
            {
                Assert.True(p.EndRegister >= p.StartRegister, p.ToString());
                if (words.TryGetValue(p.ParameterValType!, out var n)) Assert.Equal(n, p.EndRegister - p.StartRegister + 1);
                // True exactly when the span meets 44378–44379; for example, 44379–44380 fails and
                // 44376–44377 passes.
                Assert.False(p.StartRegister <= 44379 && p.EndRegister >= 44378, p.ToString());
                // No forbidden register may fall inside a span, so a read split at forbidden
                // registers never cuts through a parameter.
                Assert.DoesNotContain(forbidden, r => r >= p.StartRegister && r <= p.EndRegister);
            });
            // After sorting by start register, each span must end before the next one begins, so
            // two parameters never share a register; equal starts fail too.
            Assert.All(registered.Zip(registered.Skip(1)), pair => Assert.True(pair.First.EndRegister < pair.Second.StartRegister, pair.Second.ToString()));
        }

        foreach (var shared in new[] { "Device model name", "Device serial number" })
        {
            Parameter pm = Catalogue.GetParameterByName("PM130P", shared), em = Catalogue.GetParameterByName("EM235", shared);
            // Both models must place these two parameters at the same registers with the same
            // type, so either model's map reads them from any meter.
            Assert.Equal((pm.StartRegister, pm.EndRegister, pm.ParameterValType), (em.StartRegister, em.EndRegister, em.ParameterValType));
        }
    }

    [Theory]
    [InlineData("null")]
    [InlineData("{ \"Meters\": [] }")]
    [InlineData("{ \"Models\": [ { \"Name\": \"X\", \"Views\": [ { \"Name\": \"V\", \"Chapters\": [ { \"Name\": \"C\", \"Parameters\": [ { \"Name\": \"P\", \"ValType\": \"System.Uint16\" } ] } ] } ] } ] }")]
    [InlineData("{ \"Models\": [ { \"Name\": \"X\", \"Views\": [] }, { \"Name\": \"x\", \"Views\": [] } ] }")]
    public void AWrongCatalogueGivesConfigSchemaException(string text)
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, text);
            Assert.Throws<ConfigSchemaException>(() => new ConfigProvider(path));
        }
        finally
        {
            // Runs even when the assertion fails, so no temporary file is left behind.
            File.Delete(path);
        }
    }
}
