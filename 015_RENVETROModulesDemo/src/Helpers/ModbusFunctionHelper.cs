using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.ConfigService;
using Prism.Ioc;

namespace RENVETRO.Modules.Demo.Helpers
{
    public static class ModbusFunctionHelper
    {
        /// <summary>
        /// Looks up the function text for an enum value under the "PM130P" section, indexed by the
        /// enum's integer value.
        /// </summary>
        public static bool TryConvertEnumToFunctionValue(Enum value, out string result)
        {
            var configProvider = GetConfigProvider();

            var enumType = value.GetType();
            Type underlyingType = Enum.GetUnderlyingType(enumType);
            // Convert.ToInt32 throws for enum values outside int range, such as large ulong-backed
            // members.
            int enumValue = Convert.ToInt32(value);

            // Result is null when the section or entry is missing, yet the method still returns
            // true, so callers must check result.
            result = configProvider.GetFunction(enumType.Name, "PM130P")?[enumValue]?.Value;

            return true;
        }

        /// <summary>
        /// Matches function text case-insensitively and returns the option's item index boxed as
        /// int, not as the target enum type.
        /// </summary>
        public static bool TryConvertFunctionValueToEnum(string value, Type targetType, out object result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Looks up the "ModbusFunctions" section, unlike the forward conversion, so the two
            // directions read different config sections.
            var function = GetConfigProvider().GetFunction(targetType.Name, "ModbusFunctions");
            if (function == null)
            {
                return false;
            }

            ModbusFunctionOption option = function.ModbusFunctionOptions
                .FirstOrDefault(option => option.Value.Equals(value, StringComparison.OrdinalIgnoreCase));

            if (option == null)
            {
                return false;
            }

            result = (int)option.FunctionItemIndex;

            return true;
        }

        private static IConfigProvider GetConfigProvider() 
            => ContainerLocator.Container.Resolve<IConfigProvider>();
    }
}
