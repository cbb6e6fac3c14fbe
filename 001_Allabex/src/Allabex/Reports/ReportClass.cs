/*
 * Builds a DataTable of display rows that describe a report's settings form, reading from a
 * DataSet of report configuration tables. The constructor creates the empty table with its text
 * columns and then calls the add methods in a fixed order. Each add method appends at most one
 * row, so the call order is the row order: the title label comes first and the variant drop-down
 * second. Every row is made by adding a blank row and then setting columns on the last row.
 */
using System;
using System.Data;
using ReportProject;

namespace Allabex.Reports
{
    public class ReportClass
    {
        /// <summary>
        /// Filled by the constructor. Each row carries an asp_type such as "label" or
        /// "dropdownlist" and a title; list rows also carry '#'-separated dictionary and
        /// dictionary_links strings.
        /// </summary>
        public DataTable resultNastr; 
        private int resultNastrFieldCount = 12;

        public ReportClass(DataSet reportNastr)
        {
            initResultNastr();
            addTitle(reportNastr);
            addVariant(reportNastr);
            addCommonControl(reportNastr);
            addOtbors(reportNastr);
            addTree(reportNastr);
            addGroup(reportNastr);
            addButton(reportNastr);
        }

        private void initResultNastr()
        {
            // All columns are added without a type, so they hold strings, and any column a row
            // does not set stays DBNull.
            resultNastr = new DataTable("ReportNastr");
            resultNastr.Columns.Add("obj_code");
            resultNastr.Columns.Add("asp_type");
            resultNastr.Columns.Add("title");
            resultNastr.Columns.Add("data");
            resultNastr.Columns.Add("attributes");
            resultNastr.Columns.Add("label_attributes");
            resultNastr.Columns.Add("dictionary");
            resultNastr.Columns.Add("dictionary_links");
            resultNastr.Columns.Add("dictionary_add_parameters");
            if (!resultNastr.Columns.Contains("label_attributes"))
                resultNastr.Columns.Add("label_attributes");
            resultNastr.Columns.Add("orders");
            resultNastr.Columns.Add("nastrSave");
        }

        private void addButton(DataSet reportNastr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private void addGroup(DataSet reportNastr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private void addTree(DataSet reportNastr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private void addOtbors(DataSet reportNastr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private void addCommonControl(DataSet reportNastr)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private void addVariant(DataSet reportNastr)
        {
            // Variants are shown only when a SQUERY_USE_VARIANT value exists, is not DBNull and is
            // not "0" after trimming. Only the first matching row is read.
            DataRow[] useVariant = reportNastr.Tables["Squery_object_values"].Select("class_code='SQUERY_USE_VARIANT'");
            if (useVariant.Length == 0 || useVariant[0]["value"] == DBNull.Value || useVariant[0]["value"].ToString().Trim() == "0")
                return;

            DataRow[] rows = reportNastr.Tables["Squery_variants"].Select("class_code='SQUERY_USER_VARIANT'");
            if( rows.Length == 0 )
            {
                Logger.Error("В списке настроек отчета указано использовать варианты, но список вариантов пуст");
                return;
            } 

            string dict = "";
            string linkVar = "";
            // Names and links are appended in parallel, so the Nth name pairs with the Nth link. A
            // row missing either one is skipped for both lists, which keeps them aligned.
            foreach (DataRow row in rows)
            {
                if (row["name"] == DBNull.Value || row["link"] == DBNull.Value)
                {
                    Logger.Error("В списке вариантов название или линк равны DBNull");
                    continue;
                }
                dict = dict + row["name"] + "#";
                linkVar = linkVar + row["link"] + "#";   
            }
            // Empty only when every variant row was skipped. Otherwise both strings end with
            // exactly one '#', which is cut off; for example, names A and B give "A#B#" and then
            // "A#B".
            if (dict.Length == 0)
                return;
            dict = dict.Substring(0, dict.Length - 1);
            linkVar = linkVar.Substring(0, linkVar.Length - 1);

            // Rows.Add() with no arguments appends a row of DBNull values, which the next lines
            // fill through the last row index.
            resultNastr.Rows.Add();
            resultNastr.Rows[resultNastr.Rows.Count - 1]["asp_type"] = "dropdownlist";
            resultNastr.Rows[resultNastr.Rows.Count - 1]["title"] = "Вариант настроек отчета";
            resultNastr.Rows[resultNastr.Rows.Count - 1]["dictionary"] = dict;
            resultNastr.Rows[resultNastr.Rows.Count - 1]["dictionary_links"] = linkVar;
        }
       
        private void addTitle(DataSet reportNastr)
        {
            // Only the first SQUERY_CLASS row's name becomes the title. With no such row, or a
            // DBNull name, no row is added and every later row moves up by one.
            DataRow[] reportClass = reportNastr.Tables["Squery_objects"].Select("class_code='SQUERY_CLASS'");
            if (reportClass.Length == 0 || reportClass[0]["name"] == DBNull.Value)
            {
                Logger.Error("В списке настроек отчета отсутствует название отчета");
                return;
            } 

            string reportTitle = reportClass[0]["name"].ToString();

            resultNastr.Rows.Add();
            resultNastr.Rows[resultNastr.Rows.Count - 1]["asp_type"] = "label";
            resultNastr.Rows[resultNastr.Rows.Count - 1]["title"] = reportTitle;
        }

    }
}
