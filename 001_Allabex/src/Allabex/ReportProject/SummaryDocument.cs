using System;
using System.Collections.Generic;

namespace Allabex.ReportProject
{
    /// <summary>
    /// Причина формирования отчета (системная настройка 636): документ, вызвавший отчет,
    /// дополнительные параметры и участвующие в формировании объекты.
    /// </summary>
    [Serializable]
    public class SummaryDocument
    {
        public string Code { get; set; }
        public int FormSLink { get; set; }
        public string Parametrs { get; set; }
        public string Values { get; set; }
        public string ObjCode { get; set; }
        public int ShowProtocol { get; set; }
        public List<int> Links { get; set; }
    }
}
