/*
 * Renders an electronic-auction protocol as ASP.NET Web Forms controls. The constructor lets
 * DocumentProtocol load the protocol, then wraps each of its Lots in a DocumentAuctionCard of the
 * electronic auction type and keeps them in EAuctionLots in the same order. Each GetProtocolPanel
 * overload walks that list with a counter starting at 1 and nests one panel per lot. The string
 * overload uses the compact text layout of GetELotPanel1. The DocumentOrder overload adds the
 * electronic site address and uses GetELotPanel, which also adds product and participant tables.
 * Text taken from the data passes through HtmlText before it goes into label markup, and the
 * counter prefixes every numbered line.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using AllabexProcurementUtil;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
    /// <summary>
    /// Summary description for DocumentEAuctionProtocol
    /// </summary>
    public class DocumentEAuctionProtocol : DocumentProtocol
    {
        #region Fields

        /// <summary>
        /// Holds cards built from the base Lots. It stays null when the object is built with a link
        /// of zero or less, so GetProtocolPanel needs a protocol built with a positive link.
        /// </summary>
        private ArrayList m_EAuctionLots; 
       
        #endregion  
        
        #region Properties
        
        public ArrayList EAuctionLots
        {
            get { return m_EAuctionLots; }
        }
        #endregion
        #region Ctor
        public DocumentEAuctionProtocol(int link)
            :base(link)
        {
            if (link > 0)
            {
                // The list is created and filled here, so EAuctionLots is complete as soon as the
                // constructor returns.
                m_EAuctionLots = new ArrayList();  
                SetELotsData();
               
            }
        }
        #endregion
        #region Private Implementation
        /// <summary>
        /// Converts any value to a string (a null object gives an empty string) and HTML-encodes
        /// it. Characters such as &lt; and &amp; in names, addresses or reasons are then shown as
        /// text instead of being read as markup, since Label.Text is written out as is.
        /// </summary>
        private static string HtmlText(object value)
        {
            return HttpUtility.HtmlEncode(Convert.ToString(value));
        }
        /// <summary>
        /// Creates one card per lot in Lots order; every card gets the electronic auction purchase
        /// model.
        /// </summary>
        private void SetELotsData()
        {
            foreach (DocumentLot docLot in this.Lots)
            {
                m_EAuctionLots.Add(new DocumentAuctionCard(docLot.Link, PurchaseModelType.Electronic_Аукцион ));
            }
        }
         /// <summary>
         /// Builds the detailed panel for one lot in this order: a heading with lot number, start
         /// price and end time; a product table; a participant table; then either the last and
         /// second-last offers plus the winner, or the failure reason; and finally a horizontal
         /// rule. counter is the 1-based position used for numbers such as "3.1" and "3.2".
         /// </summary>
         private Panel GetELotPanel(DocumentAuctionCard docELot, int counter)
         {
             string linkStr = docELot.Link.ToString();
             // главная панель (вкладка)
             Panel pnlMain = new Panel();
             // The panel and all its child controls take IDs ending in the lot link, so the IDs
             // are unique only while the lots' links differ.
             pnlMain.ID = "panel" + linkStr;

             Label labelDelete = new Label();
             // This label is added last, so each lot's block ends with a rule that separates it
             // from the next.
             labelDelete.Text = "<br> <hr/> </br>";
             Label labelHeadLot = new Label();
             // For counter 3 the heading lines are numbered 3., 3.1 and 3.2. Only the register
             // number is HTML-encoded; the sum and stop time are inserted as formatted values.
             labelHeadLot.ID = "head" + linkStr;
             // содержание вкладки в три строки
             //  первая строка -   номер лота
             labelHeadLot.Text = String.Format("<b>{0}. Лот № {1} </b> <br/><br/>", counter.ToString(), HtmlText(docELot.DocumentRegNumber));
             //  вторая строка - НМЦК 
             labelHeadLot.Text += String.Format("{0}.1 Начальная цена лота :<b>{1}</b> <br/><br/>", counter, string.Format("{0:C}", docELot.Summa));
             //  третья строка - время окончания прогрузки
             labelHeadLot.Text += String.Format("{0}.2 Время завершения торгов по лоту :<b>{1}</b> <br/><br/>", counter, docELot.StopTime);
             //  для таблицы список продукции и плагина список пользователей
             Label labelHeadProd = new Label();
             labelHeadProd.ID = "headProd" + linkStr;
             labelHeadProd.Text = "Список продукции:  <br/>";
             Label labelheadUser = new Label();
             labelheadUser.ID = "headUser" + linkStr;
             // The participant caption continues the same numbering as item .3.
             labelheadUser.Text = String.Format("<br/>{0}.3 Участники аукциона (подавшие заявки):  </b> <br/>", counter);
             // таблица продукции
             Table tblProd = new Table();
             tblProd.ID = "tblProd" + linkStr;
             tblProd.CellSpacing = 1;
             tblProd.CellPadding = 3;
             tblProd.CssClass = "ListTable";
             // строка заголовка
             TableRow tableRowHead = new TableRow();
             TableHeaderCell cellHeadProdTovar = new TableHeaderCell();
             cellHeadProdTovar.CssClass = "itemTableHead";
             cellHeadProdTovar.Text = "Наименование продукции или услуг";
             TableHeaderCell cellHeadProdChars = new TableHeaderCell();
             cellHeadProdChars.CssClass = "itemTableHead";
             cellHeadProdChars.Text = "Характеристики";
             TableHeaderCell cellHeadProdEdizm = new TableHeaderCell();
             cellHeadProdEdizm.CssClass = "itemTableHead";
             cellHeadProdEdizm.Text = "Единица измерения";
             TableHeaderCell cellHeadProdCost = new TableHeaderCell();
             cellHeadProdCost.CssClass = "itemTableHead";
             cellHeadProdCost.Text = "Стоимость единицы";
             TableHeaderCell cellHeadProdKol = new TableHeaderCell();
             cellHeadProdKol.CssClass = "itemTableHead";
             cellHeadProdKol.Text = "Количество";
             TableHeaderCell cellHeadProdSum = new TableHeaderCell();
             cellHeadProdSum.CssClass = "itemTableHead";
             cellHeadProdSum.Text = "Сумма";
             tableRowHead.Controls.Add(cellHeadProdTovar);
             tableRowHead.Controls.Add(cellHeadProdChars);
             tableRowHead.Controls.Add(cellHeadProdEdizm);
             tableRowHead.Controls.Add(cellHeadProdCost);
             tableRowHead.Controls.Add(cellHeadProdKol);
             tableRowHead.Controls.Add(cellHeadProdSum);
             // добавление строки заголовка в таблицу
             tblProd.Controls.Add(tableRowHead);
             // A new DocumentLot built from the card's link supplies the product rows. The header
             // row is already in the table, so the filled rows follow it.
             ProcurementUtil.FillItemTableRows(new DocumentLot(docELot.Link), tblProd);
             

             // таблица с пользователями
             Table tblUser = new Table();
             tblUser.ID = "tblUser" + linkStr;
             tblUser.CellSpacing = 1;
             tblUser.CellPadding = 3;
             tblUser.CssClass = "ListTable";
             // строка заголовка
             TableRow tableRowHead2 = new TableRow();
             TableHeaderCell cellUsername = new TableHeaderCell();
             cellUsername.CssClass = "userTableNameHead";
             cellUsername.Text = "Наименование (ФИО)";
             TableHeaderCell cellUserInn = new TableHeaderCell();
             cellUserInn.CssClass = "userTableInnHead";
             cellUserInn.Text = "ИНН";
             TableHeaderCell cellUserAdr = new TableHeaderCell();
             cellUserAdr.CssClass = "userTableAdrHead";
             cellUserAdr.Text = "Юридический адрес (прописки)";
             // заполнение таблицы пользователей
             tableRowHead2.Controls.Add(cellUsername);
             tableRowHead2.Controls.Add(cellUserInn);
             tableRowHead2.Controls.Add(cellUserAdr);
             tblUser.Controls.Add(tableRowHead2);  
            
             // Participant rows are filled from the card itself, below the three-column header
             // added just above.
             ProcurementUtil.FillUserTableRows(docELot, tblUser);

             // добавление заполненных таблиц на панель

             pnlMain.Controls.Add(labelHeadLot);
             // The order of these Add calls is the order on the page: heading, product caption and
             // table, then participant caption and table.
             pnlMain.Controls.Add(labelHeadProd);
             pnlMain.Controls.Add(tblProd);
             pnlMain.Controls.Add(labelheadUser);
             pnlMain.Controls.Add(tblUser);
              
             // добавление остальных надписей
             // если аукцион не признан несостоявшимся
             if (docELot.PurchaseStateCode != "SYS_GZW_STATE_FAILED")
             {
                 // добавление шаблона в зависимости от того, предпоследняя цена есть или нет
                 string  strTemplate = "<br/><br/>{0}.4 Последнее предложение о цене контракта по лоту сделано: <b>{1}</b> в <b>{2}</b> и составило <b>{3}</b> <br/><br/>" +
                                                      "   Предпоследнее предложение о цене контракта по лоту сделано: " +
                                                       (docELot.BeforeName == "" ? "<b>отсутствует</b>" : "<b>{4}</b> в <b>{5}</b> и составило  <b>{6}</b> <br/>");
                 // добавление индексации в лейбле
                 Label labelLastBeforeCost = new Label();
                 // The template above gets placeholders {4} to {6} only when BeforeName is
                 // non-empty, and the branches below use the same test to decide whether to pass
                 // those three extra arguments. String.Format throws a FormatException when the
                 // template names an index with no argument, so the two tests must stay identical.
                 // When BeforeName is empty, the text ends in "отсутствует" and only {0} to {3}
                 // are filled.
                 labelLastBeforeCost.ID = "lastbeforeCost" + linkStr;
                 // текстовое сообщение с ценами
                 if (docELot.BeforeName == "")
                 {   // предпоследней цены нет
                     // Four arguments, matching placeholders {0} to {3}.
                     labelLastBeforeCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.LastName),
                                                              docELot.LastDate.ToString(),
                                                              String.Format("{0:C}", docELot.LastPrice));

                 }
                 else
                 {  // предпоследняя цена есть
                     // Seven arguments, which also cover the second-last offer in {4} to {6}.
                     labelLastBeforeCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.LastName),
                                                             docELot.LastDate.ToString(),
                                                             String.Format("{0:C}", docELot.LastPrice),
                                                             HtmlText(docELot.BeforeName), docELot.BeforeDate.ToString(),
                                                             String.Format("{0:C}", docELot.BeforePrice));
                 }

                 // добавление шаблона в зависимости от того, есть ли второй участник
                 strTemplate = "<br/><br/>{0}.5 Победитель аукциона: <b>{1}</b> ({2}) (предложение подано в <b>{3}</b> и составило <b>{4}</b>) <br/><br/>" +
                                                      "   Участник аукциона,который сделал предпоследнее предложение о цене контракта(или равное цене, предложенной победителем аукциона): " +
                                                       (docELot.SecondName == "" ? "<b>отсутствует</b>" :  "<b>{5}</b>({6}) (предложение подано в <b>{7}</b> и составило  <b>{8}</b>) <br/>");
                // добавление индексации в лейбле
                Label labelFirstSecondCost = new Label();
                // The winner text follows the same pairing. Placeholders {5} to {8} exist only
                // when SecondName is non-empty, which matches the branch that passes nine
                // arguments; otherwise five arguments fill {0} to {4}.
                labelFirstSecondCost.ID = "firstsecondCost" + linkStr;
                // текстовое сообщение с ценами
                if (docELot.SecondName != "")
                {
                    labelFirstSecondCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.FirstName), HtmlText(docELot.FirstAdr),
                                                            docELot.FirstDate.ToString(), String.Format("{0:C}", docELot.FirstPrice),
                                                            HtmlText(docELot.SecondName), HtmlText(docELot.SecondAdr),
                                                            docELot.SecondDate.ToString(), String.Format("{0:C}", docELot.SecondPrice));

                }
                else
                {   // предпоследней цены нет
                    labelFirstSecondCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.FirstName), HtmlText(docELot.FirstAdr),
                                                              docELot.FirstDate.ToString(), String.Format("{0:C}", docELot.FirstPrice));
                }

                 // Price and winner labels are added only for lots whose state is not
                 // SYS_GZW_STATE_FAILED; failed lots get only the reason label in the else branch.
                 pnlMain.Controls.Add(labelLastBeforeCost);
                 pnlMain.Controls.Add(labelFirstSecondCost); 
             }
             else  // аукцион признан несостоявшимся
             {
                Label labelReason = new Label();
                // The failure reason is HTML-encoded like the other data texts.
                labelReason.Text = String.Format("</br>Аукцион по лоту признан несостоявшимся по причине: <b>{0}.</b>", HtmlText(docELot.FailedReason));
                pnlMain.Controls.Add(labelReason);
             }
             
             pnlMain.Controls.Add(labelDelete); 

             return pnlMain;
         }

         /// <summary>
         /// Compact layout used by GetProtocolPanel(string). It shows the contract price, last and
         /// second-last offers, winner, participant list and, for failed lots, the reason, with no
         /// tables. Unlike GetELotPanel, the price lines appear for failed lots too, and the winner
         /// line then reads "отсутствует".
         /// </summary>
         private Panel GetELotPanel1(DocumentAuctionCard docELot, int counter)
         {
             string linkStr = docELot.Link.ToString();
             // главная панель (вкладка)
             Panel pnlMain = new Panel();
             // Appending the counter gives the panel a different ID at each position; the child
             // control IDs still use only the lot link.
             pnlMain.ID = "panel" + linkStr + counter.ToString();

             Label labelDelete = new Label();
             labelDelete.Text = "<br> <hr/> </br>";
             Label labelHeadLot = new Label();
             // The price line compares FirstPrice with the string "0". When they are equal, the
             // line says the auction did not take place; otherwise it shows the formatted price
             // with "р." replaced by " рублей".
             labelHeadLot.ID = "head" + linkStr;
             //  первая строка -   номер лота
             labelHeadLot.Text = String.Format("{0}. Лот № <b>{1}</b> <br/>", counter.ToString(), HtmlText(docELot.DocumentRegNumber));
             //  вторая строка - цена контракта
             labelHeadLot.Text += String.Format("{0}.1 Цена контракта: {1} <br/>", counter.ToString(),
                                                 (docELot.FirstPrice != "0" ? ("<b>" + string.Format("{0:C}",docELot.FirstPrice).Replace("р.", " рублей") + ".</b>") : " <b>аукцион признан несостоявшимся</b>"));
            
             // The heading is added before the offer and winner labels built below.
             pnlMain.Controls.Add(labelHeadLot);
            // добавление остальных надписей
             // добавление шаблона в зависимости от того, предпоследняя цена есть или нет
            string  strTemplate = "{0}.2 Последнее предложение о цене контракта  сделано:" +
                                                (docELot.LastName == "" ? "<b>отсутствует.</b></br>" : "<b>{1}</b> и составило  <b>{3}</b>. <br/>") +
                                                " {0}.3 Предпоследнее предложение о цене контракта (или равное цене, предложенной победителем аукциона) сделано: " +
                                                 (docELot.BeforeName == "" ? "<b>отсутствует.</b></br>" : "<b>{4}</b> и составило  <b>{6}.</b> <br/>");
             // добавление индексации в лейбле
             Label labelLastBeforeCost = new Label();
             // Each of the two template lines switches on its own. An empty LastName drops {1} and
             // {3}, and an empty BeforeName drops {4} and {6}. Placeholders {2} and {5} never
             // appear, so the dates passed in those positions are not shown. The arguments depend
             // only on BeforeName: four when it is empty, which is enough because the template
             // then uses no index above 3, and seven otherwise.
             labelLastBeforeCost.ID = "lastbeforeCost" + linkStr;
             // текстовое сообщение с ценами
             if (docELot.BeforeName == "")
             {   // предпоследней цены нет
                 // With BeforeName empty, the template goes no higher than {3}, so these four
                 // arguments are enough.
                 labelLastBeforeCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.LastName), docELot.LastDate.ToString(),
                                                          String.Format("{0:C}",docELot.LastPrice).Replace("р.", " рублей"));
             }
             else
             {  // предпоследняя цена есть
                 labelLastBeforeCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.LastName), docELot.LastDate.ToString(),
                                                         String.Format("{0:C}",docELot.LastPrice).Replace("р.", " рублей"),
                                                         HtmlText(docELot.BeforeName), docELot.BeforeDate.ToString(),
                                                         String.Format("{0:C}",docELot.BeforePrice).Replace("р.", " рублей"));
             }

             // добавление шаблона в зависимости от того, есть ли победитель
             strTemplate = "{0}.4 Победитель аукциона: " +
                                                  (docELot.FirstName == "" || docELot.PurchaseStateCode == "SYS_GZW_STATE_FAILED" ? "<b>отсутствует.</b></br>" : "<b>{1}</b> ({2}) (предложение подано в <b>{3}</b> и составило <b>{4}</b>). <br/><br/>");
            // добавление индексации в лейбле
            Label labelFirstSecondCost = new Label();
            // The winner template shows "отсутствует" when FirstName is empty or the lot failed;
            // otherwise it uses {1} to {4}. The arguments are chosen by SecondName, but both
            // branches pass at least five values and the template never goes past {4}, so the
            // second-participant values are ignored.
            labelFirstSecondCost.ID = "firstsecondCost" + linkStr;
            // текстовое сообщение с ценами
            if (docELot.SecondName != "")
            {
                labelFirstSecondCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.FirstName), HtmlText(docELot.FirstAdr),
                                                        docELot.FirstDate.ToString(), String.Format("{0:C}",docELot.FirstPrice).Replace("р.", " рублей"),
                                                        HtmlText(docELot.SecondName), HtmlText(docELot.SecondAdr),
                                                        docELot.SecondDate.ToString(), String.Format("{0:C}", docELot.SecondPrice).Replace("р.", " рублей"));

            }
            else
            {   // предпоследней цены нет
                labelFirstSecondCost.Text = String.Format(strTemplate, counter, HtmlText(docELot.FirstName), HtmlText(docELot.FirstAdr),
                                                          docELot.FirstDate.ToString(), String.Format("{0:C}", docELot.FirstPrice).Replace("р.", " рублей"));
            }

             // Offer and winner lines follow the heading, as items .2 to .4.
             pnlMain.Controls.Add(labelLastBeforeCost);
             pnlMain.Controls.Add(labelFirstSecondCost);

             // сами участники
             Label labelheadUser = new Label();
             labelheadUser.ID = "headUser" + linkStr;
             // Participant names arrive as one string from ProcurementUtil.GetSellersList and are
             // numbered as item .5.
             labelheadUser.Text = String.Format("{0}.5 Участники аукциона в электронной форме: {1}. <br/>", counter,
                                                 ProcurementUtil.GetSellersList(docELot));
             pnlMain.Controls.Add(labelheadUser); 

             // если аукцион признан несостоявшимся
             if (docELot.PurchaseStateCode == "SYS_GZW_STATE_FAILED")
             {
                 // Failed lots still show the offer and winner lines above; the reason is appended
                 // after the participants.
                 Label labelReason = new Label();
                 labelReason.Text = String.Format("</br>Аукцион по лоту признан несостоявшимся по причине: <b>{0}.</b>", HtmlText(docELot.FailedReason));
                 pnlMain.Controls.Add(labelReason);
             }

             // The rule ends each lot's block, as in GetELotPanel.
             pnlMain.Controls.Add(labelDelete);

             return pnlMain;
         }
        #endregion
        #region Methods

         /// <summary>
         /// Compact protocol. The panel ID is "panelLots" plus the given link, lots are numbered
         /// from 1 in EAuctionLots order, and each lot gets the GetELotPanel1 layout.
         /// </summary>
         public Panel GetProtocolPanel(string link)
         {
             int counter = 1;
             Panel pnlMain = new Panel();
             // получение главвной панели
             pnlMain.ID = "panelLots" + link; // элементы управления генерируются согласно этому идентификатору
             foreach (DocumentAuctionCard docLot in this.EAuctionLots)
             {
                 pnlMain.Controls.Add(GetELotPanel1(docLot, counter));
                 counter++;
             }
             return pnlMain;
         }
         /// <summary>
         /// Detailed protocol. It starts with the order's electronic site address, then adds one
         /// GetELotPanel per lot. The panel ID uses the order's link rather than this protocol's.
         /// </summary>
         public Panel GetProtocolPanel(DocumentOrder docOrder)
         {
             int counter = 1;
             Panel pnlMain = new Panel();
             // получение главной панели
             pnlMain.ID = "panelLots" + docOrder.Link.ToString(); // элементы управления генерируются согласно этому идентификатору
             // указание адреса ЭТП
             Label labelAdrESite = new Label();
             labelAdrESite.Text = String.Format("<br/><b>Адрес электронной площадки:</b>{0} <br/><br/>", HtmlText(docOrder.BidElectronicSite));
             Label labelBlank = new Label();
             pnlMain.Controls.Add(labelAdrESite);
             pnlMain.Controls.Add(labelBlank);
             foreach (DocumentAuctionCard docLot in this.EAuctionLots)
             {

                 pnlMain.Controls.Add(GetELotPanel(docLot, counter));
                 counter++;
             }
             return pnlMain;
         }
        #endregion
    }
}
