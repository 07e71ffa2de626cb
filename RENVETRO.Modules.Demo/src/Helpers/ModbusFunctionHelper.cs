using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.ConfigService;
using Prism.Ioc;

namespace RENVETRO.Modules.Demo.Helpers
{
    public static class ModbusFunctionHelper
    {
        /// <summary>
        /// Looks up the function text for an enum value under the "PM130P" section, by the option
        /// whose item index is the enum's integer value.
        /// </summary>
        public static bool TryConvertEnumToFunctionValue(Enum value, out string result)
        {
            var configProvider = GetConfigProvider();

            var enumType = value.GetType();
            // Convert.ToInt32 throws for enum values outside int range, such as large ulong-backed
            // members.
            int enumValue = Convert.ToInt32(value);

            // Result is null, and false returned, when the section or entry is missing.
            result = configProvider.GetFunction(enumType.Name, "PM130P")?[enumValue]?.Value;

            return result != null;
        }

        /// <summary>
        /// Matches function text case-insensitively and returns the option's item index as a value
        /// of the target enum type.
        /// </summary>
        public static bool TryConvertFunctionValueToEnum(string value, Type targetType, out object result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Looks up the same "PM130P" section as the forward conversion.
            var function = GetConfigProvider().GetFunction(targetType.Name, "PM130P");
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

            result = Enum.ToObject(targetType, option.FunctionItemIndex);

            return true;
        }

        private static IConfigProvider GetConfigProvider() 
            => ContainerLocator.Container.Resolve<IConfigProvider>();
    }
}
