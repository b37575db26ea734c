// Stand-in for the maker's Acme.Wattle.Primitives library (not available here): only what the generators call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Acme.Wattle.Primitives
{
    /// <summary>
    /// Чтение обязательных и необязательных узлов XML; ошибка называет путь элемента.
    /// </summary>
    public static class XmlReadHelpers
    {
        public static XElement ReadElement(this XContainer container, string name)
        {
            if (TryReadElement(container, name, out XElement element))
            {
                return element;
            }

            throw new InvalidOperationException($"Элемент '{name}' не найден в элементе '{GetContainerPath(container)}'.");
        }

        public static bool TryReadElement(this XContainer container, string name, out XElement element)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            element = container.Element(name);
            return element != null;
        }

        public static IEnumerable<XElement> ReadElements(this XContainer container, string name)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            return container.Elements(name).ToList();
        }

        public static XAttribute ReadAttribute(this XElement element, string name)
        {
            if (TryReadAttribute(element, name, out XAttribute attribute))
            {
                return attribute;
            }

            throw new InvalidOperationException($"Атрибут '{name}' не найден в элементе '{GetPath(element)}'.");
        }

        public static bool TryReadAttribute(this XElement element, string name, out XAttribute attribute)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            attribute = element.Attribute(name);
            return attribute != null;
        }

        public static bool ReadBool(this XAttribute attribute)
        {
            return Parse<bool>(attribute, bool.TryParse);
        }

        public static int ReadInt32(this XAttribute attribute)
        {
            return Parse(attribute, (string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value));
        }

        public static Guid ReadGuid(this XAttribute attribute)
        {
            return Parse<Guid>(attribute, Guid.TryParse);
        }

        public static T ReadEnum<T>(this XAttribute attribute) where T : struct
        {
            return Parse(attribute, (string text, out T value) => Enum.TryParse(text, false, out value) && Enum.IsDefined(typeof(T), value));
        }

        public static string GetPath(this XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return string.Concat(element.AncestorsAndSelf().Reverse().Select(e => "/" + e.Name.LocalName));
        }

        private static string GetContainerPath(XContainer container)
        {
            return container is XElement element ? GetPath(element) : "/";
        }

        private delegate bool TryParseHandler<T>(string text, out T value);

        private static T Parse<T>(XAttribute attribute, TryParseHandler<T> tryParse)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }

            if (tryParse(attribute.Value, out T value))
            {
                return value;
            }

            throw new InvalidOperationException($"Значение '{attribute.Value}' атрибута '{attribute.Name}' элемента '{GetPath(attribute.Parent)}' не корректно.");
        }
    }
}
