using System.Data;

namespace Allabex.Core.ReportGenerator
{
    /// <summary>
    /// Генератор отчетов по шаблону (см. Base.Generator).
    /// </summary>
    public class Generator : Base.Generator
    {
        public Generator(DataTable nastr) : base(nastr)
        {
        }
    }
}
