/*
 * StreamReader that decodes the journal with Encoding.Default instead of UTF-8.
 */
using System.Text;
using System.IO;
namespace JournalAnalyzer.Utils
{
    class JournalReader : StreamReader
    {
        public JournalReader(string journalFile) : base(journalFile, Encoding.Default)
        {

        }
    }
}
