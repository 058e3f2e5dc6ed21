// Stand-in for the host application's assay import from Excel assay templates and the download of assays.
using System;
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class ValvariaImportExternalAssay : IValvariaImportExternalAssay
    {
        private readonly ValvariaDocument _document;
        public ValvariaImportExternalAssay(ValvariaDocument document) { _document = document; }

        public List<string> GetAssayNameFromFile(VALVARIAAssayTemplate template, string path) => throw new NotSupportedException("GetAssayNameFromFile");

        public void ExecuteImportExternalAssaySilence(VALVARIAAssayTemplate template, string path, List<string> names, List<Guid> ids) =>
            throw new NotSupportedException("ExecuteImportExternalAssaySilence");
    }

    public static partial class HostViewModels
    {
        static ValvariaViewModel CreateDownload(ValvariaDocument document) => new ValvariaViewModel("VALVARIADownloadAssayViewModel");
    }
}
