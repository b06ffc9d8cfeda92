namespace InsightConnect.Models.Interfaces
{
    /// <summary>
    /// Each model supplies its own positional SQL and matching parameter arrays.
    /// </summary>
    public interface IBaseDbModel
    {
        int Id { get; set; }

        // Methods to generate SQL statements and parameters
        string GetInsertSql();
        object[] GetInsertParameters();
        string GetUpdateSql();
        object[] GetUpdateParameters();
    }
}
