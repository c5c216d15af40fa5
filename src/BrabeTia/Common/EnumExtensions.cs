using System.ComponentModel;

namespace BrabeTia.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The [Description] of an enum value, or its name when it has none.
        /// </summary>
        public static string GetDescriptionText(this System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return description?.Description ?? value.ToString();
        }
    }
}
