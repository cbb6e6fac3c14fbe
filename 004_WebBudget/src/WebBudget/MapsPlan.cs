/*
 * Collects plan and execution figures for a set of correspondents from a map and turns them into
 * chart colors, names and percent labels. The constructor picks row 0 or 1 by type, runs one
 * stored-procedure call per correspondent in a single batch, and copies the chosen row of each
 * result table into tableInfo. corrNames, corrProc and tableInfo are filled in the same order, so
 * one row index addresses all three.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;

namespace WebBudget
{

	[Serializable]
	public class MapsPlan
	{
		#region Поля и Enum

		public enum TIP
		{
			DOHOD = 0,
			RASHOD = 1,
		}

		private System.Collections.ArrayList corrNames;
		private System.Collections.ArrayList corrProc;
		private DataSet allInfo;

		private int	countRaions;
		public int  GetCountRaions
		{
			get {return countRaions;}
		}

		private DataTable tableInfo;
		public  DataTable GetSourceGraph
		{
			get {return tableInfo;}
		}

		/// <summary>
		/// Row of each result table to read: 0 for income, 1 for expenses.
		/// </summary>
		private int	idxGraph;

		private string title;
		public  string GetTitle
		{
			get {return title;}
		}
		
		/// <summary>
		/// Eleven colors from red to green, indexed by how many tenths of the plan are reached.
		/// </summary>
		private Color[] color = new Color[]{
											   Color.FromArgb(255,0,0),
											   Color.FromArgb(255,64,0),
											   Color.FromArgb(255,128,0),
											   Color.FromArgb(255,160,0),
											   Color.FromArgb(255,192,0),
											   Color.FromArgb(255,224,0),
											   Color.FromArgb(255,255,0),
											   Color.FromArgb(224,255,0),
											   Color.FromArgb(192,255,0),
											   Color.FromArgb(128,255,0),
											   Color.FromArgb(64,255,0)											   
											};

		
		public string GetNameRaion (int idxRow)
		{
			if (idxRow < 0 || idxRow > tableInfo.Rows.Count-1)
				return "";
			else 
				return corrNames[idxRow].ToString();
		}

		#endregion

		public MapsPlan(Maps map, MapsPlan.TIP tip)
		{
			if (tip == MapsPlan.TIP.DOHOD)
			{
				idxGraph = 0;
				title = "Исполнение плана по доходам.";
			}
			else
			{
				idxGraph = 1;
				title = "Исполнение плана по расходам.";
			}

			countRaions = 0;
			corrProc = new System.Collections.ArrayList();
			corrNames= new System.Collections.ArrayList();
			tableInfo = new DataTable();

			InitialAllInfo(map);
			InitialGraphInfo(tip);
		}

		private void InitialAllInfo(Maps map)
		{
			string request="";
			foreach (string corr in map.GetColorToCorr.Values)
			{
				// One exec per correspondent, joined with semicolons and sent as one batch; names
				// are added in the same order.
				request += string.Format("exec VJ_REPORT_DRAMEVIA @corr={0},@date='{1}';", corr, map.endDate);
				corrNames.Add(map.GetCorrNames[corr].ToString());
			}
			allInfo = SqlCommon.ExecuteDataSet (request);
		}

		private void InitialGraphInfo(MapsPlan.TIP tip)
		{
			tableInfo.Columns.Add("ISP", typeof(decimal));
			tableInfo.Columns.Add("PLAN", typeof(decimal));
			tableInfo.Columns.Add("NAME", typeof(decimal));		//кст. Не используется
			
			for(int i=0; i < allInfo.Tables.Count; i++)
			{
				countRaions++;
				DataTable tableSource = allInfo.Tables[i];
				DataRow newRow = tableInfo.NewRow();

				idxGraph = idxGraph + 1;
				idxGraph = idxGraph - 1;

				// A null PLAN or ISP counts as 0.
				decimal	planView = (tableSource.Rows[idxGraph]["PLAN"] != System.DBNull.Value ? (System.Decimal)tableSource.Rows[idxGraph]["PLAN"]:0);
				decimal ispView  = (tableSource.Rows[idxGraph]["ISP"] != System.DBNull.Value ?(System.Decimal)tableSource.Rows[idxGraph]["ISP"]:0);

				corrProc.Add(tableSource.Rows[idxGraph]["PROC"]);
				newRow["PLAN"] = planView;
				newRow["ISP"] = ispView;	
				newRow["NAME"] = 0;
							
				tableInfo.Rows.Add(newRow.ItemArray);
				
			}
		}

		public Color GetColor(int idxRow)
		{
			if (idxRow < 0 || idxRow > tableInfo.Rows.Count-1)
				return color[0];

			DataRow newRow = tableInfo.Rows[idxRow];
			decimal plan = (decimal)newRow["PLAN"];
			decimal isp  = (decimal)newRow["ISP"];
			// A zero plan has no ratio and gets the first color.
			if (plan != 0)
			{
				// isp 45 against plan 100 gives floor(4.5) = 4, color (255,192,0); reaching or
				// passing the plan clamps to 10 and a negative ratio to 0.
				int zn = (int)Math.Floor((float)(isp*10/plan));
				zn = zn > 10 ? 10 : zn;
				zn = zn < 0 ? 0 : zn;

				return color[zn];
			}
			else 
				return color[0];
		}
		public string GetProc (int idxRow)
		{
			if (idxRow < 0 || idxRow > tableInfo.Rows.Count-1)
				return "0,0%";
				
			// The stored PROC value is shown unchanged with a percent sign; "0" and out-of-range
			// rows give "0,0%".
			string process ="";
			process = corrProc[idxRow].ToString();

            //проверка на ноль, чтобы в tooltip не вылезал 0 при фидбеке
            if (process =="0")
                return "0,0%";
			
			return process+"%";
		}

	}//MapsPlan
}//WebBudget
