using System;
using System.ComponentModel;
using System.Linq;

namespace VideoDownloader.Model
{
    public static class EnumDescriptionExtension
    {
        /// <summary>
        /// The value's localizable description when it has one, else its plain Description, else its
        /// name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field == null)
                return value.ToString();
            var attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().ToList();
            var attribute = attributes.FirstOrDefault(a => a is LocalizableDescriptionAttribute) ?? attributes.FirstOrDefault();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
