using System.Collections.Generic;

namespace RENVETRO.DataModels.DB
{
    /// <summary>
    /// Модель данных реального физического Устройства 
    /// </summary>
    public class Device: DbBaseModel
    {
        /// <summary>
        /// Уникальное имя устройства
        /// </summary>
        public virtual string? Name { get; set; }

        /// <summary>
        /// Маркировка устройства. Не уникальна. Тип модели устройства
        /// </summary>
        public virtual string? Model { get; set; }

        /// <summary>
        /// Коллекция значений записей. Экземпляр должен сохранять ссылку
        /// </summary>
        public virtual Data? Data { get; set; }

        /// <summary>
        /// Коллекция значений конфигурирования
        /// </summary>
        public virtual HashSet<ConfigValue>? ConfigValue { get; set; }

        /// <summary>
        /// Ссылка на группу
        /// </summary>
        public virtual Group? Group { get; set; }

        /// <summary>
        /// A device of a temporary connection.
        /// </summary>
        public virtual bool IsTemporary { get; set; }

        /// <summary>
        /// The configuration value of that parameter (same parameter, <see cref="Parameter.Equals(Parameter?)"/>), or null.
        /// </summary>
        public ConfigValue? GetConfigValueByParameterData(Parameter? parameter) =>
            ConfigValue?.FirstOrDefault(cv => cv.Parameter == parameter);

        public override string ToString()
        {
            return $"[{Id}]\t{Name}\t" +
                   $"|\tGroup:\t{Group}\t" +
                   $"|\tModel:\t{Model}\t|\n\tConfig:" +
                   $"{string.Join(", ", ConfigValue ?? [])}"+ $"\t|\tData:\t{Data}";
        }
    }
}
