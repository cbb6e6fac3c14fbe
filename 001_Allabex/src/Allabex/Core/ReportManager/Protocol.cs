using System;
using System.Collections.Generic;

namespace Allabex.Core.ReportManager
{
    /// <summary>
    /// Протокол формирования отчета: строки сообщений.
    /// </summary>
    [Serializable]
    public class Protocol : List<string>
    {
        public override string ToString()
        {
            return string.Join(Environment.NewLine, this);
        }
    }
}
