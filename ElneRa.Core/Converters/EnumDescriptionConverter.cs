/*
 * Turns an enum value into display text, using the Description attribute on its member when there
 * is one and the member name otherwise. Because ProvideValue returns the instance itself, markup
 * can use the converter inline without declaring it as a resource.
 */
namespace ElneRa.Core.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Reflection;
    using System.ComponentModel;
    using System.Collections.Generic;

    using ElneRa.Core.Extensions;


    [ValueConversion(sourceType: typeof(Enum), targetType: typeof(IEnumerable<ValueDescription>))]
    public class EnumDescriptionConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source yields UnsetValue, so the binding falls back to its FallbackValue or
            // to the target property's default.
            if (value == null)
                return DependencyProperty.UnsetValue;

            return GetDescription((Enum)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// For example, SensorSize.OneHalf gives "½”". A cast value that matches no member, such as
        /// (SensorSize)9, finds no member and falls back to "9".
        /// </summary>
        public static string GetDescription(Enum en)
        {
            Type type = en.GetType();
            MemberInfo[] memInfo = type.GetMember(en.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return en.ToString();
        }

    }
}
