/*
 * Exposes an audit string and lets callers set an offline name.
 */
namespace ElneRa.Core.Services
{
    public interface IAuditInfoService
    {
        string AuditString { get; }
        void SetOfflineName(string name);
    }
}
