using System;

namespace Allabex.Core.Repmaker.Cache
{
    /// <summary>
    /// Заголовок шаблона отчёта: откуда шаблон взят (база или файл), его имя, размер, ключ
    /// источника и дата, по которым судят, не устарела ли копия шаблона.
    /// </summary>
    public class TemplateHeaderStructure
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string FileSourceHash { get; set; }
        public RepmakerEnum.TemplateType FileSourceType { get; set; }
        public DateTime FileDateTime { get; set; }
    }
}
