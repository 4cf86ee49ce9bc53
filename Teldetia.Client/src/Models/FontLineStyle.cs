/*
 * Text decoration for text items: plain or underlined, numbered from 1.
 */
namespace Teldetia.Client.Models
{
    public enum FontLineStyle { Normal = 1, Underline }
}
