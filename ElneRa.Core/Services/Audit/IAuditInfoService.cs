/*
 * A contract that supplies the current audit string, sets an offline name, and parses an audit
 * string asynchronously.
 */
namespace ElneRa.Core.Services.Audit
{
    using System.Threading.Tasks;

    public interface IAuditInfoService
    {
        string AuditString { get; }

        void SetOfflineName(string name);

        Task<AuditInfo> GetAuditInfoFromString(string str);
    }
}
