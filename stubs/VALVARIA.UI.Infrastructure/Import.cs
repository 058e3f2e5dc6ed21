// Stand-in for the host application's assay import from Excel assay templates and the download of assays.
// The stand-in's assay template is described in the README ("Assay template"): a sheet is an assay
// sheet when A1 reads "Assay Name", B1 holds the name and C1 is empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using BelneLia.TorroRex.Infrastructure;
using FlexCel.XlsAdapter;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class ValvariaImportExternalAssay : IValvariaImportExternalAssay
    {
        private readonly ValvariaDocument _document;
        public ValvariaImportExternalAssay(ValvariaDocument document) { _document = document; }

        public List<string> GetAssayNameFromFile(VALVARIAAssayTemplate template, string path) =>
            HostViewModels.AssaySheets(HostViewModels.OpenTemplate(template, path)).Select(s => s.Name).ToList();

        /// <summary>Adds to the current case each assay sheet whose sheet name or B1 name is listed; ids gets their uuids.</summary>
        public void ExecuteImportExternalAssaySilence(VALVARIAAssayTemplate template, string path, List<string> names, List<Guid> ids)
        {
            var xls = HostViewModels.OpenTemplate(template, path);
            if (!(_document.GetCurrentCase() is ValvariaCase c) || names == null) return;
            var added = HostViewModels.ImportSheets(_document, c, xls, Path.GetFileName(path), s => names.Contains(s.SheetName) || names.Contains(s.Name));
            ids.AddRange(added.Select(a => a.Assay.uuid));
        }
    }

    /// <summary>One downloaded assay: where it came from, its name in the workbook and when.</summary>
    [DataContract]
    public class DownloadRecord
    {
        [DataMember] public string Address { get; set; }
        [DataMember] public string AssayName { get; set; }
        [DataMember] public DateTime Time { get; set; }
    }

    public static partial class HostViewModels
    {
        internal class AssaySheet { public int Sheet; public string SheetName, Name; }

        internal static XlsFile OpenTemplate(VALVARIAAssayTemplate template, string path) =>
            template == VALVARIAAssayTemplate.AssayTemplate ? new XlsFile(path) : throw new NotSupportedException("Template " + template);

        static object Value(XlsFile xls, int sheet, int row, int col)
        {
            int xf = 0;
            return xls.GetCellValue(sheet, row, col, ref xf);
        }

        static string Cell(XlsFile xls, int sheet, int row, int col) => Convert.ToString(Value(xls, sheet, row, col), CultureInfo.InvariantCulture)?.Trim() ?? string.Empty;

        static double? Number(XlsFile xls, int sheet, int row, int col)
        {
            var value = Value(xls, sheet, row, col);
            if (value is double d) return d;
            return double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
        }

        internal static List<AssaySheet> AssaySheets(XlsFile xls) =>
            Enumerable.Range(1, xls.SheetCount)
                .Where(i => Cell(xls, i, 1, 1).ToUpperInvariant() == "ASSAY NAME" && Cell(xls, i, 1, 2) != "" && Cell(xls, i, 1, 3) == "")
                .Select(i => new AssaySheet { Sheet = i, SheetName = xls.GetSheetName(i), Name = Cell(xls, i, 1, 2) }).ToList();

        static bool Is(string label, string name) => string.Equals(label, name, StringComparison.OrdinalIgnoreCase);

        /// <summary>Reads one assay sheet of the template (values in stored units: C, kg/m3, wt%).</summary>
        static ValvariaAssay ReadAssay(XlsFile xls, AssaySheet s)
        {
            var assay = new ValvariaAssay { Name = s.Name };
            string block = null;
            for (int row = 2; ; row++)
            {
                var label = Cell(xls, s.Sheet, row, 1);
                if (label == "") break;
                var n = assay.Cuts.Count;
                if (Is(label, "Cut"))
                {
                    for (int col = 2; Cell(xls, s.Sheet, row, col) != ""; col++) assay.Cuts.Add(new AssayCut { Name = Cell(xls, s.Sheet, row, col) });
                    block = "Cut";
                }
                else if (Is(label, "Distillation") || Is(label, "Light Ends")) block = label.ToUpperInvariant();
                else if (block == "DISTILLATION" && Number(xls, s.Sheet, row, 1) is double percent)
                    assay.Distillation.Add(new DistillationPoint { Percent = percent, Temperature = Number(xls, s.Sheet, row, 2) ?? 0 });
                else if (block == "LIGHT ENDS")
                    assay.LightEnds.Add(new LightEnd { Component = label, Value = Number(xls, s.Sheet, row, 2) ?? 0 });
                else if (block == null)
                {
                    var field = typeof(AssayDescription).GetProperty(label, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (field?.PropertyType == typeof(string)) field.SetValue(assay.Description, Cell(xls, s.Sheet, row, 2));
                    else if (field?.PropertyType == typeof(double)) field.SetValue(assay.Description, Number(xls, s.Sheet, row, 2) ?? 0);
                }
                else if (Is(label, "Initial Temperature") || Is(label, "Final Temperature"))
                    for (int i = 0; i < n; i++)
                    {
                        var t = Number(xls, s.Sheet, row, i + 2) ?? 0;
                        if (Is(label, "Initial Temperature")) assay.Cuts[i].InitialTemperature = t; else assay.Cuts[i].FinalTemperature = t;
                    }
                else
                    assay.Properties.Add(new AssayProperty { Name = label, Values = Enumerable.Range(0, n).Select(i => Number(xls, s.Sheet, row, i + 2)).ToList() });
            }
            return assay;
        }

        /// <summary>Adds the taken assay sheets to the case, each under a free name when its name is taken.</summary>
        internal static List<(AssaySheet Sheet, ValvariaAssay Assay)> ImportSheets(ValvariaDocument document, ValvariaCase c, XlsFile xls, string source, Func<AssaySheet, bool> take)
        {
            var added = new List<(AssaySheet, ValvariaAssay)>();
            foreach (var s in AssaySheets(xls).Where(take))
            {
                var assay = ReadAssay(xls, s);
                if (c.FindAssay(assay.Name) != null) assay.Name = FreeName(c, assay.Name);
                assay.Description.FromSource = source;
                c.Assays.Add(assay);
                added.Add((s, assay));
            }
            if (added.Count == 0) return added;
            c.IsDirty = true;
            document.CaseViewModelOf(c).UpdateChildren();
            return added;
        }

        /// <summary>A local copy of the workbook at an address: a path or file: URI is copied, any other URI downloaded.</summary>
        static string Fetch(string address)
        {
            var uri = File.Exists(address) ? new Uri(Path.GetFullPath(address)) : new Uri(address);
            var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(uri.AbsolutePath));
            if (uri.IsFile) File.Copy(uri.LocalPath, local);
            else using (var web = new WebClient()) web.DownloadFile(uri, local);
            return local;
        }

        static ValvariaViewModel CreateDownload(ValvariaDocument document)
        {
            var vm = new ValvariaViewModel("VALVARIADownloadAssayViewModel");
            var history = new List<DownloadRecord>();
            string HistoryFile() => document.Options.CustomerFile("DownloadHistory.json");
            vm.On("InitializeDownloadHistory", _ =>
                history = File.Exists(HistoryFile()) ? CaseFile.Load<List<DownloadRecord>>(HistoryFile()) : new List<DownloadRecord>());
            vm.Answer("GetAllDownloadAssay", _ =>
            {
                var table = new TableModel().AddRow("Address", "Assay", "Time");
                foreach (var r in history) table.AddRow(r.Address, r.AssayName, r.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                return table;
            });
            vm.Answer("DownloadAssay", arg =>
            {
                var ids = new List<Guid>();
                if (!(document.GetCurrentCase() is ValvariaCase c)) return ids;
                foreach (var address in (arg as List<string>) ?? new List<string>())
                {
                    var local = Fetch(address);
                    try
                    {
                        foreach (var (s, assay) in ImportSheets(document, c, new XlsFile(local), address, _ => true))
                        {
                            ids.Add(assay.uuid);
                            history.Add(new DownloadRecord { Address = address, AssayName = s.Name, Time = DateTime.Now });
                        }
                    }
                    finally { File.Delete(local); }
                }
                CaseFile.Write(history, HistoryFile());
                return ids;
            });
            return vm;
        }
    }
}
