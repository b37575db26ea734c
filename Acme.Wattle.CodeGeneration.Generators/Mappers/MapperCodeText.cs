using System;
using System.IO;
using System.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    public class MapperCodeText
    {
        private readonly StringBuilder m_text;
        /// <summary>
        /// Passed to the indent helper on every indented line. It stays null when the first
        /// constructor is used.
        /// </summary>
        private readonly string m_startIdnetText;

        /// <summary>
        /// Current nesting level. Scope, parameter and Inc/DecIndent calls change it, and every
        /// indented line reads it.
        /// </summary>
        private int m_indent;

        public MapperCodeText(StringBuilder text, int indent = 0)
        {
            m_text = text ?? throw new ArgumentNullException(nameof(text));
            m_indent = indent;
        }

        /// <summary>
        /// Starts at level zero and hands startIdnetText to the indent helper for every line.
        /// </summary>
        public MapperCodeText(StringBuilder text, string startIdnetText)
        {
            m_text = text ?? throw new ArgumentNullException(nameof(text));
            m_startIdnetText = startIdnetText ?? throw new ArgumentNullException(nameof(startIdnetText));
        }

        public MapperCodeText BeginMethod()
        {
            BeginScope();
            return this;
        }


        /// <summary>
        /// Closes the brace opened by BeginMethod, then adds a blank line to separate the next
        /// member.
        /// </summary>
        public MapperCodeText EndMethod()
        {
            EndScope();
            Line();
            return this;
        }

        /// <summary>
        /// Writes an if block that throws ArgumentNullException; for example, "dto" gives "if (dto
        /// == null)". The throw sits one level deeper, and the level is restored, so the net indent
        /// is unchanged.
        /// </summary>
        public MapperCodeText AssertArgementNotNull(string name)
        {
            Line($"if ({name} == null)");
            m_text.AppendLine(GetCodeLineIdent() + "{");
            m_indent++;
            m_text.AppendLine(GetCodeLineIdent() + $"throw new ArgumentNullException(nameof({name}));");
            m_indent--;
            m_text.AppendLine(GetCodeLineIdent() + "}");
            return this;
        }

        /// <summary>
        /// The condition is inserted verbatim and name is used only in nameof; for example,
        /// ("count", "count &lt; 0") gives "if (count &lt; 0)".
        /// </summary>
        public MapperCodeText AssertArgumentNotOutOfRange(string name, string condition)
        {
            Line($"if ({condition})");
            m_text.AppendLine(GetCodeLineIdent() + "{");
            m_indent++;
            m_text.AppendLine(GetCodeLineIdent() + $"throw new ArgumentOutOfRangeException(nameof({name}));");
            m_indent--;
            m_text.AppendLine(GetCodeLineIdent() + "}");
            return this;
        }

        /// <summary>
        /// Unless noParseLines is set, the text is split with StringReader and every line gets the
        /// current indent, so a multi-line block passed as one string is reindented as a whole. The
        /// empty string is handled first because StringReader yields no lines for it, which would
        /// write nothing.
        /// </summary>
        public MapperCodeText Line(string text, bool noParseLines = false)
        {
            if (noParseLines)
            {
                m_text.AppendLine(GetCodeLineIdent() + text);
                return this;
            }

            if (text == "")
            {
                m_text.AppendLine(GetCodeLineIdent());
                return this;
            }

            using var stringReader = new StringReader(text);
            string line;
            while ((line = stringReader.ReadLine()) != null)
            {
                m_text.AppendLine(GetCodeLineIdent() + line);
            }

            return this;
        }

        /// <summary>
        /// Writes one parameter per line, one level deeper, with commas between them and ")" after
        /// the last. For example, ("int a", "int b") gives "int a," then "int b)". With no texts,
        /// nothing is written.
        /// </summary>
        public MapperCodeText MethodParameters(params string[] texts)
        {
            m_indent++;
            for (var i = 0; i < texts.Length; i++)
            {
                if (i == texts.Length - 1)
                {
                    Line($"{texts[i]})");
                }
                else
                {
                    Line($"{texts[i]},");
                }
            }
            m_indent--;

            return this;
        }

        /// <summary>
        /// Each text goes through the splitting overload, so any element may itself hold several
        /// lines.
        /// </summary>
        public MapperCodeText Line(params string[] texts)
        {
            foreach (string text in texts)
            {
                Line(text);
            }

            return this;
        }

        public MapperCodeText RawLine(params string[] texts)
        {
            foreach (string text in texts)
            {
                m_text.AppendLine(text);
            }

            return this;
        }

        /// <summary>
        /// Writes an empty line with no indent prefix, unlike Line("").
        /// </summary>
        public MapperCodeText Line()
        {
            m_text.AppendLine("");
            return this;
        }

        /// <summary>
        /// Every line is prefixed with "/// " unless it already starts with "///" after leading
        /// blanks, in which case it is written trimmed. Lines go out with noParseLines set because
        /// each is already a single line.
        /// </summary>
        public MapperCodeText SummarySimple(string text)
        {
            Line("/// <summary>");

            using var stringReader = new StringReader(text);
            string line;
            while ((line = stringReader.ReadLine()) != null)
            {
                if (!line.TrimStart().StartsWith("///"))
                {
                    Line("/// " + line, true);
                }
                else
                {
                    Line(line.TrimStart(), true);
                }
            }
            Line("/// </summary>");

            return this;
        }

        public MapperCodeText PragmaWarningDisableBegin(string what, string comment)
        {
            RawLine($"#pragma warning disable {what} // {comment}");

            return this;
        }

        public MapperCodeText PragmaWarningDisableEnd(string what, string comment)
        {
            RawLine($"#pragma warning restore {what} // {comment}");

            return this;
        }

        public MapperCodeText IncIndent()
        {
            m_indent++;
            return this;
        }

        public MapperCodeText DecIndent()
        {
            m_indent--;
            return this;
        }

        /// <summary>
        /// Writes the opening brace and raises the level when constructed, then undoes both in
        /// Dispose. For example, using an OpenScope(";") closes the block with "};". m_isDisposed
        /// makes a second Dispose a no-op, so the level drops only once.
        /// </summary>
        public class ScopeVisitor:IDisposable
        {
            private bool m_isDisposed;
            private readonly MapperCodeText m_owner;
            private readonly string m_suffix;

            public ScopeVisitor(MapperCodeText owner, string suffix)
            {
                m_isDisposed = false;
                m_owner = owner;
                m_suffix = suffix;

                m_owner.m_text.AppendLine(m_owner.GetCodeLineIdent() + "{");
                m_owner.m_indent++;
            }

            public void Dispose()
            {
                if (m_isDisposed)
                {
                    return;
                }

                m_owner.m_indent--;

                if (m_suffix != null)
                {
                    m_owner.m_text.AppendLine(m_owner.GetCodeLineIdent() + $"}}{m_suffix}");
                }
                else
                {
                    m_owner.m_text.AppendLine(m_owner.GetCodeLineIdent() + "}");
                }

                m_isDisposed = true;
            }
        }

        public ScopeVisitor OpenScope(string suffix = null)
        {
            return new ScopeVisitor(this, suffix);
        }

        public MapperCodeText BeginScope()
        {
            m_text.AppendLine(GetCodeLineIdent() + "{");
            m_indent++;
            return this;
        }

        /// <summary>
        /// Closes size nested scopes, lowering the level before each brace so every brace lines up
        /// with its opener; size 0 writes nothing.
        /// </summary>
        public MapperCodeText EndScope(int size = 1)
        {
            for (int i = 0; i < size; i++)
            {
                m_indent--;
                m_text.AppendLine(GetCodeLineIdent() + "}");
            }

            return this;
        }

        /// <summary>
        /// The suffix follows the brace directly, for example ")" or ";".
        /// </summary>
        public MapperCodeText EndScope(string suffix)
        {
            m_indent--;
            m_text.AppendLine(GetCodeLineIdent() + $"}}{suffix}");

            return this;
        }

        /// <summary>
        /// Opens a try block after a blank line. EndMethodBody or EndMethodBodyAsync writes the
        /// matching catch.
        /// </summary>
        public MapperCodeText BeginMethodBody()
        {
            Line();
            BeginCriticalSection();
            return this;
        }

        /// <summary>
        /// action runs inside the generated catch, before CatchException, so callers can add
        /// statements at the catch's indent.
        /// </summary>
        public MapperCodeText EndMethodBody(Action action, string sessionName = "session")
        {
            _ = EndCriticalSection(action, sessionName);
            return this;
        }

        public MapperCodeText EndMethodBodyAsync(Action action, string sessionName = "session")
        {
            _ = EndCriticalSectionAsync(action, sessionName);
            return this;
        }

        public MapperCodeText BeginCriticalSection()
        {
            Line("try");
            BeginScope();
            return this;
        }

        /// <summary>
        /// Closes the try scope and writes a catch that calls CatchException with the variable
        /// named by sessionName, then maps the exception through m_exceptionPolicy. If the policy
        /// returns the same instance, ExceptionDispatchInfo rethrows it with its original stack
        /// trace; otherwise the mapped exception is thrown.
        /// </summary>
        public MapperCodeText EndCriticalSection(Action action, string sessionName = "session")
        {
            EndScope();

            Line("catch (Exception exception)");
            BeginScope();
            
            action?.Invoke();
            Line($"CatchException({sessionName}, exception);");
            Line();
            Line("var targetException = m_exceptionPolicy.Apply(exception);");
            Line("if (ReferenceEquals(targetException, exception))");
            BeginScope();
            Line("ExceptionDispatchInfo.Capture(exception).Throw();");
            EndScope();
            Line();
            Line("throw targetException;");

            EndScope();
            return this;
        }

        /// <summary>
        /// Same catch as EndCriticalSection, but it awaits ApplyAsync, so it fits only async
        /// methods that have cancellationToken in scope.
        /// </summary>
        public MapperCodeText EndCriticalSectionAsync(Action action, string sessionName = "session")
        {
            EndScope();

            Line("catch (Exception exception)");
            BeginScope();
            
            action?.Invoke();
            Line($"CatchException({sessionName}, exception);");
            Line();
            Line("var targetException = await m_exceptionPolicy.ApplyAsync(exception, cancellationToken).ConfigureAwait(false);");
            Line("if (ReferenceEquals(targetException, exception))");
            BeginScope();
            Line("ExceptionDispatchInfo.Capture(exception).Throw();");
            EndScope();
            Line();
            Line("throw targetException;");

            EndScope();
            return this;
        }

        /// <summary>
        /// Every indented write goes through this method; RawLine and Line() bypass it.
        /// </summary>
        private string GetCodeLineIdent()
        {
            return CodeGeneratorHelpers.GetCodeLineIndent(m_indent, m_startIdnetText);
        }
    }
}
