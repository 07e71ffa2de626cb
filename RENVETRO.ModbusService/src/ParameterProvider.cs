/*
 * Reads and writes device parameters over Modbus holding registers, using connections obtained
 * from a pool. A read turns the requested parameters into a sorted list of registers and splits it
 * into ranges of at most RequestSize registers that avoid the model's forbidden registers. It
 * polls each range, cuts each parameter's words back out and stacks them into a value. It then
 * applies the unit scale, resolved once per unit, and flags values that fail the range check. A
 * write copies each value, divides it by its unit scale, converts it to words, groups contiguous
 * registers into chunks, optionally authorizes with a numeric password, and writes chunk by chunk.
 * The finalize flag decides whether the call creates and disposes its own connection; otherwise
 * reads borrow and release a pooled connection, and writes leave disposal and authorization
 * clearing to the caller.
 */
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using ModbusWrapper;
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using Microsoft.Extensions.Logging;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Utils;

namespace RENVETRO.ModbusService
{
    public class ParameterProvider : IParameterProvider
    {
        private readonly IConfigProvider _configService;
        private readonly ILogger _loggingService;
        private readonly IModbusConnectionPool _connectionPool;
        private readonly IUnitScaleProvider _unitScaleProvider;
        /// <summary>
        /// Upper bound on registers per group: a read range spans at most this many registers from
        /// its start to its end, and a write chunk holds at most this many registers.
        /// </summary>
        private const int RequestSize = 120;

        /// <summary>
        /// Raised from GetValues for each value whose range check fails. It carries the
        /// ConfigValue, already scaled and marked out of range, and the unscaled stacked value.
        /// </summary>
        public event Action<ConfigValue, object>? FetchedValueIsOutOfRange;

        public ParameterProvider(
            IConfigProvider configService,
            ILogger loggingService,
            IModbusConnectionPool connectionPool,
            IUnitScaleProvider unitScaleProvider)
        {
            _configService = configService;
            _loggingService = loggingService;
            _connectionPool = connectionPool;
            _unitScaleProvider = unitScaleProvider;
        }

        /// <summary>
        /// Runs GetValues with the same arguments and wraps each ConfigValue in a LogValue, keeping
        /// query order.
        /// </summary>
        public async Task<IEnumerable<LogValue>> GetLogValues(CommunicationParameters cp, CommunicationTypes communicationType, IEnumerable<Parameter> queryList, CancellationToken token, bool finalize = true)
          => (await GetValues(cp, communicationType, queryList, token, finalize)).Select(cv => new LogValue(cv));

        public async Task<IEnumerable<ConfigValue>> GetValues(CommunicationParameters cp, CommunicationTypes communicationType, IEnumerable<Parameter> queryList, CancellationToken token, bool finalize = true)
        {
            token.ThrowIfCancellationRequested();

            // The descriptor identifies the device both for acquiring a pooled connection and for
            // resolving unit scales.
            var descriptor = cp.ToDescriptor(communicationType);
            IModbusConnection? conn = null;
            bool acquired = false;
            try
            {
                // With finalize, a fresh connection is created here and disposed in finally.
                // Otherwise a pooled connection is acquired, and because acquired is set, it is
                // released rather than disposed.
                if (finalize)
                {
                    conn = await _connectionPool.CreateConnection(cp, communicationType, token);
                }
                else
                {
                    conn = await _connectionPool.AcquireConnection(descriptor, token);
                    acquired = true;
                }

                // A null connection counts as closed, so both a failed creation and a closed link
                // end here before any read.
                if (conn?.IsClosed ?? true)
                {
                    throw new ModbusWrapperException($"Could not connect to the {cp}");
                }

                List<(ushort registerId, ushort value)> polledValuesList = new();
                // Items arrive in ascending register order because the registers are sorted before
                // being split into ranges. The per-parameter slicing below depends on that order.
                await foreach (var item in ReadParametersAsChunksAsync(conn, queryList, cp.ModelName, token).WithCancellation(token))
                {
                    // A register id of 0 in the polled data aborts the whole read. The exception
                    // is built from the first queried parameter's start register and 1, and the
                    // checked cast throws OverflowException if that register does not fit a
                    // ushort.
                    if (item.registerId == 0)
                    {
                        long? startReg = queryList.FirstOrDefault()?.StartRegister;
                        throw new ModbusWrapperException(null, checked((ushort)startReg!.Value), 1);
                    }
                    polledValuesList.Add(item);
                }

                // Pre-resolve per-unit scales once per device. A unit absent from the dictionary
                // is read without scaling.
                var scaleMap = await PreResolveScalesAsync(queryList, descriptor, cp.ModelName, token).ConfigureAwait(false);

                // Process polled values, converting to words as needed.
                return queryList.Select(parameter =>
                {
                    // Takes this parameter's words from the sorted list: it skips registers below
                    // the start and takes registers until one passes the end. Example: polled
                    // (199,a), (200,b), (201,c), (205,d) and a parameter spanning 200..201 give b,
                    // c. A parameter whose registers were all dropped as forbidden gets no words
                    // and falls to the null default below.
                    IEnumerable<ushort> words = polledValuesList
                        .SkipWhile(s => s.registerId < parameter.StartRegister)
                        .TakeWhile(s => s.registerId <= parameter.EndRegister)
                        .Select(p => p.value);

                    // Convert the words back to the actual value
                    object? value = null;
                    if (words.Any())
                    {
                        // The connection stacks the words into a value of the parameter's declared
                        // type before the value is turned into text.
                        value = conn.StackWords(words, parameter.ParameterValType);

                        var configValue = new ConfigValue
                        {
                            Parameter = parameter,
                            Value = Convert.ToString(value, CultureInfo.InvariantCulture),
                        };

                        // Per-parameter scale lookup. Defaults to (HasScale=false, Scale=1.0) for
                        // parameters without a resolved unit entry.
                        var (hasScaleFlag, unitScale) =
                            parameter.Unit is not null && scaleMap.TryGetValue(parameter.Unit, out var entry)
                                ? entry
                                : (HasScale: false, Scale: 1.0);

                        // Scaling changes configValue in place, so the range check below sees the
                        // scaled value, while RawOutOfRangeValue keeps the unscaled one.
                        ApplyReadScale(configValue, hasScaleFlag, unitScale);

                        // Check if the parameter is in range by Modbus
                        if (configValue.ValidateNumericValueInRange() == false)
                        {
                            configValue.IsOutOfRange = true;
                            configValue.RawOutOfRangeValue = value;
                            // ToList materializes this projection inside the try, so the event
                            // fires while the connection is still held and before GetValues
                            // returns. The flagged value is still returned to the caller.
                            this.FetchedValueIsOutOfRange?.Invoke(configValue, value!);
                        }
                        return configValue;
                    }

                    // Default in case nothing was fetched
                    return new ConfigValue
                    {
                        Parameter = parameter,
                        Value = null
                    };
                }).ToList();
            }
            finally
            {
                // Cleanup matches how the connection was obtained: created connections are
                // disposed through the pool, and acquired ones are released. If acquisition itself
                // threw, acquired is still false and nothing is released.
                if (finalize)
                {
                    ResetAndDispose(conn);
                }
                else if (acquired)
                {
                    _connectionPool.ReleaseConnection(conn!, false);
                }
            }
        }

        /// <summary>
        /// Resolves the scale of every distinct unit in the parameter list once and returns
        /// the results keyed by Parameter.Unit.
        /// </summary>
        private async Task<Dictionary<string, (bool HasScale, double Scale)>> PreResolveScalesAsync(
            IEnumerable<Parameter> parameters, ConnectionDescriptor descriptor, string? modelName, CancellationToken token)
        {
            // Keys use ordinal comparison, so units that differ only in case are resolved and
            // stored separately. The TryGetValue lookup in GetValues uses this same comparer.
            var scaleMap = new Dictionary<string, (bool HasScale, double Scale)>(StringComparer.Ordinal);

            // Null and whitespace units are dropped, so parameters without a unit fall back to the
            // unscaled default in GetValues. Each remaining unit is resolved once, one after
            // another, however many parameters share it.
            var distinctUnits = parameters.Select(p => p.Unit)
                                          .Where(u => !string.IsNullOrWhiteSpace(u))
                                          .Distinct(StringComparer.Ordinal);
            foreach (var unit in distinctUnits)
            {
                // Without a model name the scale is resolved locally.
                (bool HasScale, double Scale) entry = modelName is null
                    ? _unitScaleProvider.ResolveScaleLocal(unit)
                    : await _unitScaleProvider.ResolveScaleAsync(descriptor, modelName!, unit, token)
                        .ConfigureAwait(false);
                scaleMap[unit!] = entry;
            }

            return scaleMap;
        }

        /// <summary>
        /// Applies the per-unit scale to <paramref name="configValue"/>. When <c>hasScale</c> is true,
        /// the raw value is multiplied by <c>scale</c>; otherwise the value is left as-is.
        /// </summary>
        private static void ApplyReadScale(ConfigValue configValue, bool hasScale, double scale)
        {
            // Skip values without a parameter.
            if (string.IsNullOrEmpty(configValue.ParameterName) || configValue.Parameter is null)
                return;

            // Parse the raw numeric value; non-numeric content (string regs etc.) short-circuits.
            if (!double.TryParse(configValue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var numericValue))
                return;

            // Example: raw "1234" with scale 0.5 becomes "617". With hasScale false the text stays
            // as read, but the range and decimal steps below still run. Decimal places come from
            // the scale: 0.01 gives round(2) = 2, 0.5 gives round(0.30) = 0, and 1 or more gives
            // 0.
            if (hasScale)
            {
                // The scaled value is written with the invariant culture, as the parse above and
                // ConfigValue's range check read it, so they agree on the decimal separator.
                configValue.Value = (numericValue * scale).ToString(CultureInfo.InvariantCulture);
            }

            // Take the range from the parameter options when no range is set.
            var (minRange, maxRange) = configValue.Parameter.Range;
            (double min, double max) optionsRange = default;
            // A range of (-infinity, -infinity) marks an unset range. Only then are the Options
            // parsed as a range, and on success the result is written onto the Parameter object
            // itself, so it persists beyond this value.
            if (double.IsNegativeInfinity(minRange) && double.IsNegativeInfinity(maxRange)
                && configValue.Parameter.Options.TryParseValueAsRange(out optionsRange))
            {
                configValue.Parameter.Range = optionsRange;
            }

            // Display decimals follow from a fractional scale.
            configValue.DecimalPlaces = scale > 0 && scale < 1
                ? (int)Math.Round(-Math.Log10(scale))
                : 0;
        }

        /// <summary>
        /// Divides the value to write by the per-unit scale when the unit has one.
        /// </summary>
        private void ApplyWriteScale(ConfigValue configValue, ConnectionDescriptor descriptor, string? modelName, CancellationToken token)
        {
            // Values with no parameter, or with text that does not parse as a number, are left
            // unchanged, so string parameters are written as entered.
            if (configValue.Parameter is null) return;

            // Parse the user-entered value once (invariant, as read values are written); skip non-numeric writes.
            if (!double.TryParse(configValue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return;

            // Without a model name the scale is resolved locally.
            var (hasScale, scale) = modelName is null
                ? _unitScaleProvider.ResolveScaleLocal(configValue.Parameter)
                : _unitScaleProvider
                    .ResolveScaleAsync(descriptor, modelName, configValue.Parameter, token)
                    .ConfigureAwait(false).GetAwaiter().GetResult();

            // Example: entered "617" with scale 0.5 and type System.UInt16 becomes "1234". Type
            // names resolve case-insensitively. Convert.ChangeType rounds a fractional quotient
            // and throws OverflowException outside the type's range. Any of these throws aborts
            // SetValues before a connection is opened.
            if (hasScale)
            {
                string valueType = configValue.Parameter.ParameterValType
                    ?? throw new InvalidOperationException("Parameter should have a type: " + configValue.Parameter);
                if (Type.GetType(valueType, false, true) is { } resolvedType)
                {
                    configValue.Value = Convert.ChangeType(value / scale, resolvedType, CultureInfo.InvariantCulture).ToString();
                }
                else
                {
                    throw new InvalidOperationException("Unsupported type: " + configValue.Parameter.ParameterValType);
                }
                return;
            }
        }

        /// <summary>
        /// Turns the query into one ascending register sequence and streams the polled (register,
        /// value) pairs range by range.
        /// </summary>
        private async IAsyncEnumerable<(ushort registerId, ushort value)> ReadParametersAsChunksAsync(
            IModbusConnection conn,
            IEnumerable<Parameter> queryList,
            string? modelName,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // A token that is already cancelled ends the stream empty instead of throwing.
            if (cancellationToken.IsCancellationRequested)
                yield break;

            // All registers of all parameters, ordered and deduplicated by start register:
            var allRegisters = queryList
                .OrderBy(p => p.StartRegister)
                .DistinctBy(p => p.StartRegister)
                .SelectMany(p => Enumerable.Range(checked((int)p.StartRegister!.Value), checked((int)(p.EndRegister - p.StartRegister + 1)!.Value)))
                .Select(reg => checked((ushort)reg));

            // Parameters that share a start register contribute only the first one's span. Each
            // span expands to every register, so 300..302 yields 300, 301, 302, and a register
            // above 65535 throws OverflowException when enumerated. The ranges are produced
            // lazily, as the loop pulls them.
            var readRanges = this.GetValidReadRanges(allRegisters, RequestSize, modelName);
            await foreach (var item in this.PollAllRangesAsync(conn, readRanges, cancellationToken))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Groups the sorted registers under a key that grows whenever the span from the group's
        /// first register would exceed requestSize or would contain a forbidden register. A
        /// forbidden register therefore starts a new group. Every following register then sees it
        /// inside its span, so the forbidden register ends up alone in its group, which Skip(1)
        /// empties and Where drops. Example: 100..103 with 102 forbidden gives groups {100,101},
        /// {102}, {103} and ranges (100,101), (103,103).
        /// </summary>
        private IEnumerable<(ushort start, ushort end)> GetValidReadRanges(IEnumerable<ushort> sortedRegisters, ushort requestSize, string? modelName)
        {
            var forbiddenSet = _configService.GetForbiddenRegistersSet(modelName);

            // On an empty register sequence, which an empty query list produces, First throws
            // InvalidOperationException.
            var rangeStart = sortedRegisters.First();
            // The GroupBy key selector mutates rangeStart and groupKey, so the grouping relies on
            // GroupBy visiting each register once, in order, as it reads the source.
            int groupKey = 0;
            var groups = sortedRegisters
                .GroupBy(reg =>
                {
                    // reg - rangeStart + 1 is the span length. With rangeStart 100 and requestSize
                    // 120, register 219 still fits and 220 starts a new group. A null forbidden
                    // set counts as having no forbidden registers.
                    if (reg - rangeStart + 1 <= requestSize &&
                        forbiddenSet?.Any(forbiddenReg => rangeStart <= forbiddenReg && forbiddenReg <= reg) != true)
                    {
                        return groupKey;
                    }

                    groupKey++;
                    rangeStart = reg;
                    return groupKey;
                })
                .Select(grp => forbiddenSet?.Contains(grp.First()) == true ? grp.Skip(1) : grp)
                .Where(grp => grp.Any());

            // Each surviving group becomes (first, last). Registers in gaps between parameters
            // inside a group are read as well, because the range is continuous.
            foreach (var grp in groups)
                yield return new(grp.First(), grp.Last());
        }

        /// <summary>
        /// Reads the ranges one after another on the same connection and yields each register with
        /// its value. Cancellation between ranges or between items ends the stream without
        /// throwing.
        /// </summary>
        private async IAsyncEnumerable<(ushort registerId, ushort value)> PollAllRangesAsync(
            IModbusConnection conn, IEnumerable<(ushort start, ushort end)> limitedPortions,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            foreach (var range in limitedPortions)
            {
                if (cancellationToken.IsCancellationRequested)
                    yield break;

                // Registers are paired by position with the returned array through Zip, which
                // stops at the shorter side, so a reply shorter than the range leaves the last
                // registers out.
                var values = await GetSingleRangeValues(conn, range, cancellationToken);

                // Pair each register of the range with the value read for it
                var polledValues = Enumerable.Range(range.start, range.end - range.start + 1)
                    .Select(i => checked((ushort)i))
                    .Zip(values, (register, polledValue) => (register, polledValue));

                foreach (var polledValue in polledValues)
                {
                    if (cancellationToken.IsCancellationRequested)
                        yield break;

                    yield return polledValue;
                }
            }
        }

        internal static async Task<ushort[]> GetSingleRangeValues(IModbusConnection conn, (ushort start, ushort end) range, CancellationToken token = default)
        {
            return await conn.ReadHoldingRegistersAsync(range.start, range.end, token);
        }

        /// <summary>
        /// Creates its own connection, reads one range and stacks the words using the type name
        /// System.String. A null connection throws before the try, so disposal covers only a
        /// connection that was actually created.
        /// </summary>
        public async Task<object?> GetSingleRangeValueAsync((ushort, ushort) range, CommunicationParameters cp, CommunicationTypes communicationType, CancellationToken token)
        {
            var conn = await _connectionPool.CreateConnection(cp, communicationType, token);
            if (conn is null)
            {
                throw new ModbusWrapperException($"Could not connect to the {cp}");
            }

            try
            {
                var result = await GetSingleRangeValues(conn, range, token);
                return conn.StackWords(result, typeof(string).ToString());
            }
            finally
            {
                // Through the pool, which keeps a connection another operation has acquired.
                ResetAndDispose(conn);
            }
        }

        /// <summary>
        /// Returns (0, 0) on success, or (register, code) when the device answers a write with a
        /// nonzero Modbus exception code. Other failures propagate to the caller.
        /// </summary>
        public async Task<(ushort exceptionRegister, int exceptionCode)> SetValues(CommunicationParameters cp, CommunicationTypes communicationType, IEnumerable<ConfigValue> data, SecureString password, bool withAuthorization, bool finalize = true, CancellationToken token = default, int readTimeoutMs = 1000)
        {
            token.ThrowIfCancellationRequested();

            // Resolve the connection descriptor once for all scaled writes.
            var descriptor = cp.ToDescriptor(communicationType);

            // Prepare ConfigValues list by applying the write scale, deduplicated and ordered by start register
            var filteredData = data
                .Select(configValue =>
                {
                    // ApplyWriteScale changes a copy, so the caller's objects keep the entered value
                    // and a retry (e.g. after a wrong password) is scaled once, not twice.
                    configValue = new ConfigValue { Parameter = configValue.Parameter, Value = configValue.Value };
                    // ToArray below runs this scaling for every value before any connection is
                    // opened.
                    ApplyWriteScale(configValue, descriptor, cp.ModelName, token);
                    // DistinctBy keeps the first value for each start register, so a later value
                    // for the same register is ignored.
                    return configValue;
                })
                .DistinctBy(p => p.Parameter.StartRegister)
                .OrderBy(p => p.Parameter.StartRegister)
                .ToArray();

            // Get Valid Write Ranges using the grouping key algorithm
            var validWriteRanges = GetValidWriteRanges(filteredData);

            // Convert ConfigValues to ushort words
            var convertedData = filteredData.Select(p => (p.Parameter, ConvertToWords(new ConfigValue() { Parameter = p.Parameter, Value = p.Value })));

            // Converted words keyed by chunk start register
            var mappedData = new Dictionary<ushort, ushort[]>();
            // Each First lookup re-enumerates the lazy convertedData and calls ConvertToWords for
            // entries up to the match. A conversion failure therefore throws here, still before
            // connecting.
            foreach (var chunkList in validWriteRanges)
            {
                List<ushort> chunkWords = new();
                foreach (var register in chunkList)
                {
                    // Each register takes the word of the parameter spanning it at its offset in that
                    // parameter, so a chunk that starts mid-parameter (a long run split at RequestSize)
                    // keeps its words in place; registers beyond a shorter value (text) are zero.
                    var (parameter, words) = convertedData.First(e => e.Parameter.StartRegister <= register && register <= e.Parameter.EndRegister);
                    // Example: a parameter at 10..11 with words [w0,w1] and a string parameter at
                    // 12..15 whose text gave one word [s0] form one chunk, 10..15, which maps to
                    // w0, w1, s0, 0, 0, 0.
                    var offset = (int)(register - parameter.StartRegister!.Value);
                    chunkWords.Add(offset < words.Length ? words[offset] : (ushort)0);
                }
                // Keyed by the chunk's first register, which is the address WriteValuesAsync
                // starts writing at.
                mappedData.Add(chunkList.First(), chunkWords.ToArray());
            }

            IModbusConnection? conn = null;
            int? savedReadTimeoutMs = null;
            try
            {
                // Create connection AFTER validation
                conn = await _connectionPool.CreateConnection(cp, communicationType, token);

                if (conn is null)
                {
                    throw new ModbusWrapperException($"Could not connect to the {cp}");
                }

                // Save current timeout and temporarily override for write operation
                savedReadTimeoutMs = conn.GetReadTimeoutMs();
                // The caller's readTimeoutMs applies during authorization and the writes. The
                // saved value is put back in finally.
                conn.SetReadTimeoutMs(readTimeoutMs);

                // Authorize if needed
                if (withAuthorization)
                {
                    // SecureToInt returns null for an empty or non-numeric password, which fails
                    // with the same message as a password the device rejects.
                    if (SecureToInt(password) is int passwordValue)
                    {
                        _loggingService.LogTrace("Trying to authorize from:\n" + Environment.StackTrace);
                        // The password is written to DataLogProvider.AuthorizationRegister and
                        // then checked by the device. A false result stops the call before any
                        // chunk is written.
                        conn.SetAuthorization(DataLogProvider.AuthorizationRegister, passwordValue);
                        if (await conn.TryAuthorizeAndVerifyAsync().ConfigureAwait(false) == false)
                        {
                            throw new SecurityException("Incorrect password.");
                        }
                    }
                    else
                    {
                        throw new SecurityException("Incorrect password.");
                    }
                }

                // Write each chunk sequentially
                foreach (var pair in mappedData)
                {
                    // Chunks are written one at a time. A ModbusWrapperException from any write
                    // ends the loop, and chunks written before it stay written.
                    await conn.WriteValuesAsync(pair.Key, pair.Value);
                }

                // Names are matched case-insensitively through ScalingParameterNames. Writing any
                // of them calls Invalidate on the scale provider for this device.
                if (filteredData.Any(cv => cv.ParameterName is not null && ScalingParameterNames.Contains(cv.ParameterName)))
                {
                    _unitScaleProvider.Invalidate(descriptor);
                }
            }
            catch (ModbusWrapperException e) when (e.ExceptionCode != 0)
            {
                // The device refused a write: report the register and its exception code.
                return (e.Register, e.ExceptionCode);
            }
            finally
            {
                // Restore the original read timeout if it was changed
                if (conn is not null && !conn.IsClosed)
                {
                    // The timeout is put back only inside this branch, that is, only while the
                    // connection is still open.
                    if (savedReadTimeoutMs.HasValue)
                    {
                        conn.SetReadTimeoutMs(savedReadTimeoutMs.Value);
                    }

                    // Authorization is cleared before disposal, and the inner finally disposes the
                    // connection even if clearing throws.
                    if (finalize)
                    {
                        _loggingService.LogTrace("Authorization clearing from:\n" + Environment.StackTrace);
                        try
                        {
                            await conn.CleanAuthorization().ConfigureAwait(false);
                        }
                        finally
                        {
                            ResetAndDispose(conn);
                        }
                    }
                    // else: The final ResetAndDispose will be called in an upper level
                }
                else if (finalize)
                {
                    // A connection that closed during the write has no authorization left to clear
                    // but is still disposed.
                    ResetAndDispose(conn);
                }
            }

            // Reached after a successful write, giving (0, 0).
            return default;
        }

        /// <summary>
        /// Returns the contiguous register runs of the data, split into chunks of at most RequestSize registers,
        /// one Modbus transaction each.
        /// </summary>
        internal static IEnumerable<IEnumerable<ushort>> GetValidWriteRanges(IEnumerable<ConfigValue> filteredData)
        {
            // Registers minus their index stay constant across a consecutive run. Example:
            // registers 10, 11, 12, 20 at indices 0..3 give keys 10, 10, 10, 17, so the runs are
            // {10,11,12} and {20}. A run of 250 registers is then chunked into 120, 120 and 10.
            return filteredData.OrderBy(p => p.Parameter?.StartRegister)
                // Register each parameter's full StartRegister..EndRegister span
                .SelectMany(configValue => Enumerable.Range((int)configValue.Parameter.StartRegister!.Value, (int)(configValue.Parameter.EndRegister!.Value - configValue.Parameter.StartRegister!.Value + 1L)))
                .Select(reg => checked((ushort)reg))
                .Select((register, index) => new { register, index })
                .GroupBy(x => x.register - x.index, x => x.register)
                .SelectMany(group => group.Chunk(RequestSize));
        }

        /// <summary>
        /// Convert ConfigValue to ushort array of words for transmission
        /// </summary>
        internal static ushort[] ConvertToWords(ConfigValue configValue)
        {
            // Integers become their BitConverter bytes in machine byte order, so on a
            // little-endian host the low word comes first: UInt32 65538 gives words 2, then 1.
            // Strings are ASCII-encoded. A type name that does not resolve gives TypeCode.Empty
            // and falls to the ArgumentException arm.
            var words = new List<ushort>();

            // Determine bytes based on type
            byte[] bytes = Type.GetTypeCode(Type.GetType(configValue.Parameter.ParameterValType)) switch
            {
                TypeCode.UInt16 => BitConverter.GetBytes(Convert.ToUInt16(configValue.Value)),
                TypeCode.UInt32 => BitConverter.GetBytes(Convert.ToUInt32(configValue.Value)),
                TypeCode.UInt64 => BitConverter.GetBytes(Convert.ToUInt64(configValue.Value)),
                TypeCode.Int16 => BitConverter.GetBytes(Convert.ToInt16(configValue.Value)),
                TypeCode.Int32 => BitConverter.GetBytes(Convert.ToInt32(configValue.Value)),
                TypeCode.Int64 => BitConverter.GetBytes(Convert.ToInt64(configValue.Value)),
                TypeCode.String => Encoding.ASCII.GetBytes(configValue.Value),
                _ => throw new ArgumentException("Unsupported type: " + configValue.Parameter.ParameterValType),
            };

            // Pad to a whole number of words
            if (bytes.Length % 2 != 0)
            {
                // Odd-length strings gain one zero byte, so 3 ASCII bytes become 4 bytes and two
                // words.
                Array.Resize(ref bytes, bytes.Length + 1);
            }

            // Convert bytes to ushort words
            for (int i = 0; i < bytes.Length; i += 2)
            {
                words.Add(BitConverter.ToUInt16(bytes, i));
            }

            return words.ToArray();
        }

        internal static int? SecureToInt(SecureString secureString)
        {
            // An empty SecureString returns null without any marshaling.
            if (secureString?.Length == 0)
            {
                return null;
            }
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The unmanaged copy is zeroed and freed in finally on every path after this
                // point. Text that does not parse as an int gives null.
                ptr = Marshal.SecureStringToGlobalAllocAnsi(secureString);
                return int.TryParse(Marshal.PtrToStringAnsi(ptr), out int value) ? value : null;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocAnsi(ptr);
            }
        }

        public async Task CleanAuthorizationAsync(CommunicationParameters cp, CommunicationTypes communicationType, CancellationToken token)
        {
            IModbusConnection? conn = null;
            // Connection failures are swallowed by the catch, so the method clears authorization
            // only when it gets an open connection and otherwise returns without error.
            try
            {
                conn = await _connectionPool.CreateConnection(cp, communicationType, token);
                if (conn is null)
                {
                    throw new ModbusWrapperException($"Could not connect to the {cp}");
                }
            }
            catch
            {
                // Nothing to do here. The connection sometimes is broken under Authorization
            }
            finally
            {
                // CleanAuthorization runs only on an open connection. ResetAndDispose is then
                // called, also when conn is null or closed.
                if (conn is not null && !conn.IsClosed)
                {
                    _loggingService.LogTrace("Authorization clearing from:\n" + Environment.StackTrace);
                    await conn.CleanAuthorization().ConfigureAwait(false);
                }
                ResetAndDispose(conn);
            }
        }

        public async Task<(string? Name, string? SerialNumber)> GetNameAndSerialNumberAsync(CommunicationParameters communicationParameters, CommunicationTypes communicationType, CancellationToken cancellationToken = default)
        {
            // Both parameters are looked up under the PM130P model, whatever device is connected.
            var deviceModelNameParameter = _configService.GetParameterByName("PM130P", "Device model name");
            var deviceSerialNumberParameter = _configService.GetParameterByName("PM130P", "Device serial number");
            // Setting the serial number's range to 0..double.MaxValue before the read defines the
            // bounds its range check uses. The change is made on the object the config service
            // returned.
            deviceSerialNumberParameter.Range = (0, double.MaxValue);
            var results = (await GetValues(communicationParameters, communicationType, [deviceModelNameParameter, deviceSerialNumberParameter], cancellationToken)).ToArray();
            // GetValues returns results in query order, so index 0 is the model name and index 1
            // the serial number. Either Value is null when its registers gave no words.
            return (results[0].Value, results[1].Value);
        }

        public async Task<(ulong memorySize, ulong freeMemory)> GetGeneralMemoryInfoAsync(CommunicationParameters cp, CommunicationTypes communicationType)
        {
            // Read memory size & occupied memory
            var queryParameters = _configService.GetChapterParameters("FileTransfer", "Basic", "Memory Status Registers") ?? throw new InvalidOperationException("Memory parameters configuration is missing or incorrect.");
            // With finalize false, the read uses a pooled connection that is released afterwards
            // rather than disposed. The read runs without a cancellation token.
            var memoryParameterValues = (await GetValues(cp, communicationType, queryParameters, CancellationToken.None, finalize: false)).ToArray();
            // A value named with "64" is preferred. The plain name is used only when no value with
            // the "64" name is present.
            var mem = memoryParameterValues.FirstOrDefault(lv => lv.ParameterName == "Memory size 64") ?? memoryParameterValues.FirstOrDefault(lv => lv.ParameterName == "Memory size");
            var freeMem = memoryParameterValues.FirstOrDefault(lv => lv.ParameterName == "Free memory 64") ?? memoryParameterValues.FirstOrDefault(lv => lv.ParameterName == "Free memory");

            // If either value is missing, null or not parsable as a ulong, the method throws
            // InvalidOperationException.
            if (!ulong.TryParse(mem?.Value, out var memorySize) ||
                !ulong.TryParse(freeMem?.Value, out var freeMemory))
            {
                throw new InvalidOperationException("Failed to read or parse memory status.");
            }
            return (memorySize, freeMemory);
        }

        /// <summary>
        /// Each descriptor overload converts the descriptor to CommunicationParameters and a
        /// communication type, then delegates to the matching overload with its other arguments
        /// unchanged.
        /// </summary>
        public async Task<IEnumerable<ConfigValue>> GetValues(ConnectionDescriptor descriptor, IEnumerable<Parameter> queryList, CancellationToken token = default, bool finalize = true)
        {
            return await GetValues(CommunicationParametersBridge.ToCommunicationParameters(descriptor), ConnectionDescriptorExtensions.GetCommunicationType(descriptor), queryList, token, finalize);
        }

        public async Task<object?> GetSingleRangeValueAsync((ushort, ushort) range, ConnectionDescriptor descriptor, CancellationToken token)
        {
            return await GetSingleRangeValueAsync(range, CommunicationParametersBridge.ToCommunicationParameters(descriptor), ConnectionDescriptorExtensions.GetCommunicationType(descriptor), token);
        }

        public async Task<(ushort exceptionRegister, int exceptionCode)> SetValues(ConnectionDescriptor descriptor, IEnumerable<ConfigValue> data, SecureString password, bool withAuthorization = true, bool finalize = true, CancellationToken token = default, int readTimeoutMs = 1000)
        {
            return await SetValues(CommunicationParametersBridge.ToCommunicationParameters(descriptor), ConnectionDescriptorExtensions.GetCommunicationType(descriptor), data, password, withAuthorization, finalize, token, readTimeoutMs);
        }

        public async Task CleanAuthorizationAsync(ConnectionDescriptor descriptor, CancellationToken token)
        {
            await CleanAuthorizationAsync(CommunicationParametersBridge.ToCommunicationParameters(descriptor), ConnectionDescriptorExtensions.GetCommunicationType(descriptor), token);
        }

        public async Task<(string? Name, string? SerialNumber)> GetNameAndSerialNumberAsync(ConnectionDescriptor descriptor, CancellationToken cancellationToken = default)
        {
            return await GetNameAndSerialNumberAsync(CommunicationParametersBridge.ToCommunicationParameters(descriptor), ConnectionDescriptorExtensions.GetCommunicationType(descriptor), cancellationToken);
        }

        public async Task<(ulong memorySize, ulong freeMemory)> GetGeneralMemoryInfoAsync(ConnectionDescriptor descriptor)
        {
            return await GetGeneralMemoryInfoAsync(CommunicationParametersBridge.ToCommunicationParameters(descriptor), ConnectionDescriptorExtensions.GetCommunicationType(descriptor));
        }

        /// <summary>
        /// Every disposal in this class goes through the pool's DisposeConnection rather than
        /// through the connection itself.
        /// </summary>
        private void ResetAndDispose(IModbusConnection? conn)
        {
            _connectionPool.DisposeConnection(conn);
        }

        /// <summary>
        /// Matched case-insensitively against the names of written parameters in SetValues to
        /// decide when to invalidate unit scales.
        /// </summary>
        private static readonly HashSet<string> ScalingParameterNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "PT ratio (primary to secondary ratio)",
            "Number of energy decimal places"
        };
    }
}
