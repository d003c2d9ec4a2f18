/*
 * Declares writing a CSV report for one project to a file path.
 */
using ElneRa.Core.Models;

namespace ElneRa.Core.Services
{
    public interface IReportingService
    {
        void DoCsvReport(Project project, string filePath);
    }
}
