/*
 * A named group that can sit under a parent group; its text form is the name, or an empty string
 * if there is none.
 */
namespace RENVETRO.DataModels.DB
{
    public class Group : DbBaseModel
    {
        /// <summary>
        /// Имя группы
        /// </summary>
        public virtual string? Name { get; set; }

        public virtual Group? ParentGroup { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
