/*
 * Font choices for text; Helper.GetFontName maps these to WPF family names.
 */
namespace Teldetia.Client.Models
{
    public enum FontType { Arial = 1, Calibri, CourierNew, Georgia, Tahoma, TimesNewRoman, Verdana }
}
