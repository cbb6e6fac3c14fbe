using System;

namespace Allabex.Core.MetaData
{
    /// <summary>
    /// Сведения о файле на сервисе передачи файлов.
    /// </summary>
    [Serializable]
    public class TransferFileInfo
    {
        public string FileName { get; set; }
        public long Size { get; set; }
    }
}
