// Stand-in for the maker's JD library (not available here): enum parsing and the DefaultValue
// and Description attributes of enum members.
using System.ComponentModel;
using System.Reflection;

namespace JD.Util.Tipos
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Parses a member's name; numbers and unknown names throw.
        /// </summary>
        public static T Parse<T>(this string nome) where T : struct, Enum
        {
            return Enum.GetNames<T>().Contains(nome)
                ? Enum.Parse<T>(nome)
                : throw new ArgumentException($"'{nome}' não é um valor de {typeof(T).Name}.", nameof(nome));
        }

        public static string ToDefaultValue(this Enum valor)
        {
            return Atributo<DefaultValueAttribute>(valor)?.Value?.ToString() ?? valor.ToString();
        }

        public static string ToDescription(this Enum valor)
        {
            return Atributo<DescriptionAttribute>(valor)?.Description ?? valor.ToString();
        }

        /// <summary>
        /// The first member whose default value is the given text; none throws.
        /// </summary>
        public static T GetEnumValueFromDefaultValue<T>(this string valorPadrao) where T : struct, Enum
        {
            foreach (var valor in Enum.GetValues<T>())
            {
                if (valor.ToDefaultValue() == valorPadrao)
                    return valor;
            }

            throw new ArgumentException($"Nenhum valor de {typeof(T).Name} possui o valor padrão '{valorPadrao}'.", nameof(valorPadrao));
        }

        private static TAtributo? Atributo<TAtributo>(Enum valor) where TAtributo : Attribute
        {
            return valor.GetType().GetField(valor.ToString())?.GetCustomAttribute<TAtributo>();
        }
    }
}
