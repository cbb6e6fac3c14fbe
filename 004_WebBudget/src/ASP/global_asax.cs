namespace ASP
{
    /// <summary>
    /// The class that ASP.NET's compiler makes from Global.asax in a web-site project; the pages'
    /// ApplicationInstance property names it. Built here, so the pages compile in this project.
    /// </summary>
    public class global_asax : WebBudget.Global
    {
    }
}
