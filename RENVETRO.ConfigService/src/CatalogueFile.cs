using System.Collections.Generic;
using RENVETRO.DataModels.Config;

namespace RENVETRO.ConfigService
{
    /// <summary>
    /// The schema of the catalogue file: members marked required must be present, and members not declared here
    /// are refused, so a file of another shape fails to read.
    /// </summary>
    internal sealed class CatalogueFile
    {
        public required List<ModelEntry> Models { get; init; }

        /// <summary>
        /// Parts looked up by name like a model but common to every meter; they are not listed as models.
        /// </summary>
        public List<ModelEntry> Shared { get; init; } = [];
    }

    internal sealed class ModelEntry
    {
        public required string Name { get; init; }
        public List<ushort> ForbiddenRegisters { get; init; } = [];
        public required List<ViewEntry> Views { get; init; }
        public List<FunctionEntry> Functions { get; init; } = [];
        public Dictionary<string, string> DataLogNames { get; init; } = [];
        public Dictionary<string, string> LogOperationIndexes { get; init; } = [];
    }

    internal sealed class ViewEntry
    {
        public required string Name { get; init; }
        public required List<ChapterEntry> Chapters { get; init; }
    }

    internal sealed class ChapterEntry
    {
        public required string Name { get; init; }
        public required List<ParameterEntry> Parameters { get; init; }
    }

    internal sealed class ParameterEntry
    {
        public required string Name { get; init; }

        /// <summary>
        /// The id by which datasets name the parameter (Parameter.ParameterId).
        /// </summary>
        public string? Id { get; init; }

        /// <summary>
        /// CLR type name of the value, e.g. System.UInt16 or System.String.
        /// </summary>
        public required string ValType { get; init; }

        public long? Start { get; init; }
        public long? End { get; init; }
        public ReadWrite RW { get; init; } = ReadWrite.ReadWrite;
        public bool Queryable { get; init; } = true;
        public string? Unit { get; init; }
        public string? Options { get; init; }
        public string? MetaType { get; init; }

        /// <summary>
        /// A missing bound leaves the range unchecked (negative infinity, as Parameter expects).
        /// </summary>
        public double? Min { get; init; }
        public double? Max { get; init; }
    }

    internal sealed class FunctionEntry
    {
        public required string Designator { get; init; }
        public required List<OptionEntry> Options { get; init; }
    }

    internal sealed class OptionEntry
    {
        public required long Index { get; init; }
        public required string Value { get; init; }
    }
}
