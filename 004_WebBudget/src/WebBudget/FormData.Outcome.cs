/*
 * Builds the identifier for one document edit and loads its edit data through the domain proxy;
 * the identifier goes back to the caller through the out parameter.
 */
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Webservice.Lib;

namespace WebBudget
{
  public partial class FormData
  {
    /// <summary>
    /// Данные документа для редактирования: объект code (refCode - объект, по которому
    /// читаются данные), запись link, режим mode.
    /// </summary>
    public static DocumentEditOutcome GetDocumentEditOutcome(string code, string link, string mode, string refCode, out DocumentEditIdentifier identifier)
    {
      // Data is read from refCode when it is given, but DocCode stays code: code "A" with refCode
      // "B" reads "B" for document "A".
      identifier = new DocumentEditIdentifier { ObjectCode = Utils.IsStringEmpty(refCode) ? code : refCode, Link = link };
      identifier.FilterData.DocCode = code;
      // A null mode is sent as an empty string.
      identifier.FilterData.CMode = mode ?? string.Empty;
      identifier.FilterData.Rid = System.Guid.NewGuid();
      var arguments = new LoadCommandArguments(null, null, identifier);
      return DomainProxy<DocumentEditOutcome>.ExecuteCommand(new DocumentAdapter().LoadOutcome, arguments);
    }
  }
}
