/*
 * Writes into a caller's StringBuilder the C# text of BaseAutoTestsMapper, an abstract NUnit
 * fixture that generated mapper test classes derive from. The text relies on the surrounding file
 * to declare the __Mappers alias and the namespaces of the types it names. The withContext flag
 * adds or drops the lines for m_context in the fields, SetUp and TearDown. Generated SetUp builds
 * only what is still null after DoBase_BeginSetUp, and TearDown disposes and clears the services,
 * mappers and context, so each test starts with fresh objects.
 */
using System.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Текст, общий для генераторов тестов мапперов PostgreSql и Sql Server.
    /// </summary>
    internal static class MappersTestsCodeText
    {
        /// <summary>
        /// Генерация базового класса тестов мапперов BaseAutoTestsMapper.
        /// </summary>
        /// <remarks>
        /// With withContext the base also holds an AutoTestsMappersContext, which the generator
        /// must then write into the same namespace.
        /// </remarks>
        public static void AppendBaseAutoTestsMapper(StringBuilder text, bool withContext)
        {
            text.AppendLine("    [TestFixture]");
            text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            text.AppendLine("    public abstract partial class BaseAutoTestsMapper");
            text.AppendLine("    {");

            text.AppendLine("        // ReSharper disable once UnusedMember.Global");
            // Each thread gets its own Random, seeded from the hash of a new Guid, so test threads
            // neither share one instance nor start from the same time-based seed.
            text.AppendLine("        public static readonly ThreadLocal<Random> Random = new ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));");
            text.AppendLine();
            text.AppendLine("        protected IMappers m_mappers;");
            text.AppendLine("        protected string m_dbConnectionString;");
            text.AppendLine("        protected IMappersExceptionPolicy m_mappersExceptionPolicy;");
            text.AppendLine("        protected ITimeService m_timeService;");
            if (withContext)
            {
                text.AppendLine("        protected object m_context;");
            }
            // Passed as the context argument of the __Mappers constructor below; a derived fixture
            // can set it in DoBase_BeginSetUp, and TearDown never clears it.
            text.AppendLine("        protected object m_contextMappers;");
            text.AppendLine();
            text.AppendLine("        [SetUp]");
            text.AppendLine("        public void Base_SetUp()");
            text.AppendLine("        {");
            // The begin hook runs before any null check, so a partial part can preset
            // m_timeService, m_mappersExceptionPolicy, m_mappers or m_dbConnectionString, and the
            // defaults below are then skipped.
            text.AppendLine("            DoBase_BeginSetUp();");
            text.AppendLine("            if (m_timeService == null)");
            text.AppendLine("            {");
            text.AppendLine("                m_timeService = new TimeService();");
            text.AppendLine("            }");
            text.AppendLine("            if (m_mappersExceptionPolicy == null)");
            text.AppendLine("            {");
            text.AppendLine("                m_mappersExceptionPolicy = new MappersExceptionPolicy();");
            text.AppendLine("            }");
            text.AppendLine("            if (m_mappers == null)");
            text.AppendLine("            {");
            // __Mappers is an alias that the calling generator must put into the usings of the
            // generated file; the Sql Server generator points it at the Mappers class of the
            // implementations namespace.
            text.AppendLine("                m_mappers = new __Mappers(m_mappersExceptionPolicy, m_dbConnectionString, m_timeService, WellknownInfrastructureMonitors.Mappers, WellknownInfrastructureMonitors.GetDisplayName(WellknownInfrastructureMonitors.Mappers), WellknownInfrastructureMonitors.GetDisplayName(WellknownInfrastructureMonitors.Mappers), context: m_contextMappers);");
            text.AppendLine("            }");
            // Initialize runs on every SetUp, but only when the mappers object implements
            // IMappersInitializer; otherwise the as cast yields null and the call is skipped.
            text.AppendLine("            (m_mappers as IMappersInitializer)?.Initialize();");
            if (withContext)
            {
                // The context is built after the mappers because its constructor takes them.
                text.AppendLine("            if (m_context == null)");
                text.AppendLine("            {");
                text.AppendLine("                m_context = new AutoTestsMappersContext(m_mappers);");
                text.AppendLine("            }");
            }
            text.AppendLine("            DoBase_EndSetUp();");
            text.AppendLine("        }");
            text.AppendLine();
            text.AppendLine("        [TearDown]");
            text.AppendLine("        public void Base_TearDown()");
            text.AppendLine("        {");
            // The tear-down hook runs first, while the context, mappers and services are still
            // alive.
            text.AppendLine("            DoBase_TearDown();");
            if (withContext)
            {
                text.AppendLine("            (m_context as IDisposable).SilentDispose();");
                text.AppendLine("            m_context = null;");
            }
            text.AppendLine("            m_mappers.SilentDispose();");
            // Clearing each field after disposing it makes the null checks in the next SetUp build
            // new instances instead of reusing disposed ones.
            text.AppendLine("            m_mappers = null;");
            text.AppendLine("            m_mappersExceptionPolicy.SilentDispose();");
            text.AppendLine("            m_mappersExceptionPolicy = null;");
            text.AppendLine("            m_timeService.SilentDispose();");
            text.AppendLine("            m_timeService = null;");
            text.AppendLine("        }");
            text.AppendLine();
            text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            // A partial void method with no implementing part is removed by the compiler together
            // with its calls, so these hooks cost nothing unless a test project supplies them.
            text.AppendLine("        partial void DoBase_BeginSetUp();");
            text.AppendLine();
            text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            text.AppendLine("        partial void DoBase_EndSetUp();");
            text.AppendLine();
            text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            text.AppendLine("        partial void DoBase_TearDown();");
            text.AppendLine("    }");
            text.AppendLine();
        }
    }
}
