using System;
using System.Data;
using System.Data.SqlClient;
using WebBudget;

namespace WebBudget
{
  /// <summary>
  /// Web control whose behaviour comes wholly from ControlTemplate built from the data row.
  /// </summary>
  [Serializable]
  public class WFileChooser : ControlTemplate
      {
        public WFileChooser(DataRow dataRow)
          : base(dataRow)
        {
        }

        /// <summary>
        /// Путь сохранённого ранее файла (поле ключа)
        /// </summary>
        public object OldPath { get; set; }

        /// <summary>
        /// Имя сохранённого ранее файла (поле данных)
        /// </summary>
        public object OldFileName { get; set; }

        public override void Draw(System.Web.UI.Control container)
        {
          if (ThisControl == null)
            ThisControl = new System.Web.UI.WebControls.FileUpload();
          base.Draw(container);
        }

        /// <summary>
        /// Путь файла: выбранный файл сохраняется в папку PRIMARY пользователя, без него - прежний путь
        /// </summary>
        public override object Value
        {
          get
          {
            var upload = ThisControl as System.Web.UI.WebControls.FileUpload;
            if (upload == null || !upload.HasFile)
              return OldPath;
            string path = System.IO.Path.Combine(PathProvider.Current.MapUserPhisical("PRIMARY"), PathProvider.ReplaceInvalidFileNameChars(System.IO.Path.GetFileName(upload.FileName)));
            upload.SaveAs(path);
            return path;
          }
          set { OldPath = value; }
        }

        /// <summary>
        /// Имя файла: выбранного, без него - прежнее
        /// </summary>
        public override string Text
        {
          get
          {
            var upload = ThisControl as System.Web.UI.WebControls.FileUpload;
            return upload != null && upload.HasFile ? System.IO.Path.GetFileName(upload.FileName) : Convert.ToString(OldFileName);
          }
          set { OldFileName = value; }
        }

      }
}
