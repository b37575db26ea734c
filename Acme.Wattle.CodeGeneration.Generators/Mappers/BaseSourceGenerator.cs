/*
 * Incremental Roslyn source generator base that selects the additional files named
 * DbMappers.Schema.xml. It parses each one into a SchemaModel and passes it, with the hint name
 * given to the constructor, to a new TMappersCodeGenerator. Exceptions never leave the output
 * callback. Read or parse errors and generation errors are written as source text under that hint
 * name. Anything else thrown, including by those AddSource calls, is written under the hint name
 * prefixed with "Error.".
 */
using System;
using System.IO;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public abstract class BaseSourceGenerator<TMappersCodeGenerator> : IIncrementalGenerator
        where TMappersCodeGenerator:IMappersCodeGenerator, new()
    {
        /// <summary>
        /// Hint name for the generated source. Implementations may treat it as a template (see
        /// MappersImplementsCodeGenerator).
        /// </summary>
        private readonly string m_fileName;

        protected BaseSourceGenerator(string fileName)
        {
            m_fileName = fileName;
        }

        public void Initialize(IncrementalGeneratorInitializationContext initContext)
        {
            // Compares the bare file name with ==, so the match is exact and case-sensitive, and
            // the file may sit in any folder.
            IncrementalValuesProvider<AdditionalText> textFiles =
                initContext.AdditionalTextsProvider.Where(static f => Path.GetFileName(f.Path) == "DbMappers.Schema.xml");

            initContext.RegisterSourceOutput(textFiles, (context, file) =>
            {
                try
                {
                    // Прочитать модель
                    SchemaModel schemaModel;
                    try
                    {
                        // The text is read from disk by path rather than taken from the
                        // AdditionalText content.
                        string xmlText = File.ReadAllText(file.Path);
                        schemaModel = SchemaModel.FromXml(xmlText);
                    }
                    catch (Exception exception)
                    {
                        // The exception text takes the place of generated code, and nothing else
                        // is produced for this file.
                        context.AddSource(m_fileName, $"Ошибка чтения модели {file.Path}{Environment.NewLine}{exception}");
                        return;
                    }

                    // Создать код
                    try
                    {
                        // The new() constraint lets a fresh generator be created for every
                        // matching schema file.
                        var mappersCodeGenerator = new TMappersCodeGenerator();
                        mappersCodeGenerator.Generate(context, m_fileName, schemaModel);
                    }
                    catch (Exception exception)
                    {
                        // The hint name is the same as the one used for success. If the generator
                        // already added that source before failing, AddSource throws again, and
                        // the outer catch then writes the error under its own hint name.
                        context.AddSource(m_fileName, $"Ошибка создания кода {Environment.NewLine}{exception}");
                    }
                }
                catch (Exception exception)
                {
                    // The distinct hint name keeps this AddSource from colliding with a source
                    // already added under m_fileName.
                    context.AddSource("Error." + m_fileName, $"Ошибка{Environment.NewLine}{exception}");
                }
            });
        }
    }
}
