using System.Collections.Generic;
using System.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public class UsingBuilder
    {
        private readonly HashSet<string> m_usings;

        public UsingBuilder()
        {
            m_usings = new HashSet<string>();
        }

        public UsingBuilder Add(string @using)
        {
            m_usings.Add(@using);
            return this;
        }

        /// <summary>
        /// Adds only when allowAdd is true, so optional namespaces can stay inside one fluent
        /// chain.
        /// </summary>
        public UsingBuilder Add(string @using, bool allowAdd)
        {
            if (allowAdd)
            {
                m_usings.Add(@using);
            }

            return this;
        }

        /// <summary>
        /// The set is not cleared here, so a second call returns the same directives again.
        /// </summary>
        public string Release()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("// ReSharper disable RedundantUsingDirective");

            foreach (string item in m_usings)
            {
                sb.AppendLine($"using {item};");
            }

            return sb.ToString();
        }
    }
}
