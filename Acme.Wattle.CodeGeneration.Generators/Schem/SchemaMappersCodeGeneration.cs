namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Acme.Wattle.Primitives;

    /// <summary>
    /// Описывает параметры генерации кода группы мапперов.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMappersCodeGeneration : ICloneable {

        /// <summary>
        /// Возвращает или задает пространство имен общих классов.
        /// </summary>
        public string MappersCommonNamespaceName;

        /// <summary>
        /// Возвращает или задает пространство имен интерфейсов.
        /// </summary>
        public string MappersIntefacesNamespaceName;

        /// <summary>
        /// Возвращает или задает пространство имен реализаций.
        /// </summary>
        public string MappersImplementsNamespaceName;

        /// <summary>
        /// Возвращает или задает пространство имен проверочных тестов.
        /// </summary>
        public string MappersTestsNamespaceName;

        /// <summary>
        /// Возвращает или задает категорию проверочных тестов.
        /// </summary>
        public string UnitTestCategoryName;

        /// <summary>
        /// Возвращает или задает таймаут выполнения проверочных тестов.
        /// </summary>
        public int UnitTestTimeout;

        /// <summary>
        /// Создает новый объект, являющийся копией текущего экземпляра.
        /// </summary>
        public SchemaMappersCodeGeneration Clone() {
            return (SchemaMappersCodeGeneration)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Реализация ICloneable.
        /// </summary>
        object ICloneable.Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// Сохраняет данные в виде XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, к которому добавятся данные.</param>
        public void ToXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.CommonNamespaceName, Required(this.MappersCommonNamespaceName, "MappersCommonNamespaceName")));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IntefacesNamespaceName, Required(this.MappersIntefacesNamespaceName, "MappersIntefacesNamespaceName")));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.ImplementsNamespaceName, Required(this.MappersImplementsNamespaceName, "MappersImplementsNamespaceName")));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.TestsNamespaceName, Required(this.MappersTestsNamespaceName, "MappersTestsNamespaceName")));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UnitTestCategory, Required(this.UnitTestCategoryName, "UnitTestCategoryName")));
            node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UnitTestTimeout, this.UnitTestTimeout.ToString(CultureInfo.InvariantCulture)));
        }

        private string Required(string value, string name) {
            return value ?? throw new InvalidOperationException("Не определено поле '" + name + "' объекта '" + GetType().Name + "'.");
        }

        /// <summary>
        /// Считывает данные из XML.
        /// </summary>
        /// <param name="node">Корневой XML узел, содержащий данные.</param>
        public static SchemaMappersCodeGeneration FromXml(XElement node) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            return new SchemaMappersCodeGeneration {
                MappersCommonNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.CommonNamespaceName).Value,
                MappersIntefacesNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IntefacesNamespaceName).Value,
                MappersImplementsNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.ImplementsNamespaceName).Value,
                MappersTestsNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.TestsNamespaceName).Value,
                UnitTestCategoryName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.UnitTestCategory).Value,
                UnitTestTimeout = XmlReadHelpers.ReadInt32(XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.UnitTestTimeout))
            };
        }
    }
}
