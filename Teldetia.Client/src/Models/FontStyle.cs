/*
 * Weight and slant for text items' fonts, numbered from 1.
 */
namespace Teldetia.Client.Models
{
    public enum FontStyle { Normal = 1, Bold, Italic, BoldItalic }
}
