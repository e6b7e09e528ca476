/*
 * Contract for an exporter that sends EnterpriseData to a portal, exposes which parts to send, and
 * reports upload outcomes through OnStatusUpdated.
 */
using System;
using GARSALIA.Enterprise.Models;

namespace GARSALIA.Enterprise
{
    public interface IExportData
    {
        void ExportData(EnterpriseData data);
        void UpdateSettings();
        bool IsAuthorized { get; }
        bool ShouldSendPDF { get; }
        bool ShouldSendCAD { get; }
        bool ShouldSendFeatures { get; }
        bool ShouldSendCriteria { get; }
        string PortalUrl { get; }
        string PortalResultsUrl { get; }

        event EventHandler<EnterpriseUploadStatus> OnStatusUpdated;
    }
}
