using System.Collections.Generic;

namespace PrileLix.FatturazioneElettronica.Common.Results
{
    /// <summary>
    /// Outcome of a job the windows start: Success, or the message to show.
    /// </summary>
    public class Result
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public static Result Ok()
        {
            return new Result { Success = true };
        }

        public static Result Errore(string message)
        {
            return new Result { Success = false, ErrorMessage = message };
        }
    }

    /// <summary>
    /// A result carrying files (the PDFs of an invoice).
    /// </summary>
    public class FilesResult : Result
    {
        public List<FileFE> Files { get; set; } = new List<FileFE>();
    }
}
