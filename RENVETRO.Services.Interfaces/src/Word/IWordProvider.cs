/*
 * Word report pipeline. PrepareDocumentCopyAsync copies a named template and returns the output
 * path. That path is then filled with keyed data, cleared of empty days and converted to PDF, with
 * progress sent to a log callback.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace RENVETRO.Services.Interfaces.Word;

public interface IWordProvider
{
	Task<(string templatePath, string outputTemplatePath)> PrepareDocumentCopyAsync(string templateName, CancellationToken token);
	Task ProcessDocumentAsync(string outputTemplatePath, IDictionary<string, object> data, CancellationToken token);
	Task Convert2PdfAsync(string wordPath, string pdfPath, Action<string> log);
	Task FilterOutEmptyDaysAsync(string filePath, CancellationToken token);
}
