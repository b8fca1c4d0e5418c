/*
 * Stores unsent message logs in LOCALMESSAGELOG.csv inside a given folder, one row per
 * LocalMsgLogModel in the column order of _ListHeader. The constructor makes sure the file exists,
 * WriteCSV replaces the whole file with the header plus the given rows, and ReadCSV parses the
 * rows back into models. Callers read, change the list and write it back, so they must serialise
 * those steps themselves.
 */
using Evnevo.CSBridge.Models;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Evnevo.CSBridge.CSVHelper
{
    [ComVisible(false)]
    public class CSVHelper
    {
        private string _LocalMsgLogPath;

        private readonly string _LocalMsgLogFileNm = "LOCALMESSAGELOG.csv";

        /// <summary>
        /// Column order shared by WriteCSV and the indexes 0 to 5 used in ReadCSV; changing it
        /// means changing both.
        /// </summary>
        private readonly CsvRow _ListHeader = new CsvRow { "TimeStamp", "IsSouSa", "S_SRAL_No", "Symbol", "MsgID", "MsgQuery" };

        public CSVHelper(string _appFolder)
        {
            _LocalMsgLogPath = Path.Combine(_appFolder, _LocalMsgLogFileNm);

            // An empty file lets ReadCSV open the path without a missing-file error, and it reads
            // back as an empty list.
            if (!File.Exists(_LocalMsgLogPath))
            {
                using (StreamWriter csv = new StreamWriter(new FileStream(_LocalMsgLogPath, FileMode.Create, FileAccess.ReadWrite)))
                {
                    csv.Close();
                }
            }
        }

        public void WriteCSV(List<LocalMsgLogModel> lstModel)
        {
            // A StreamWriter opened on a path overwrites the file, so each call rewrites it whole;
            // an empty list leaves only the header.
            using (var writer = new CsvFileWriter(_LocalMsgLogPath))
            {
                // Write header
                writer.WriteRow(_ListHeader);

                foreach (LocalMsgLogModel model in lstModel)
                {
                    CsvRow newRow = new CsvRow();
                    newRow.Add(model.TimeStamp);
                    newRow.Add(model.IsSouSa.ToString());
                    newRow.Add(model.S_SRAL_No);
                    newRow.Add(model.Symbol);
                    newRow.Add(model.MsgID.ToString());
                    newRow.Add(model.MsgQuery);

                    writer.WriteRow(newRow);
                }
            }
        }

        public List<LocalMsgLogModel> ReadCSV()
        {
            List<LocalMsgLogModel> lstMsgModel = new List<LocalMsgLogModel>();

            using (CsvFileReader reader = new CsvFileReader(_LocalMsgLogPath))
            {
                // One row object is reused; ReadRow replaces its fields on each line, and reading
                // stops at end of file or at the first empty line.
                CsvRow row = new CsvRow();

                while (reader.ReadRow(row))
                {
                    // strings in CsvRow are accessible by indexer:
                    string _time = row.Count >= 1 ? row[0] : string.Empty;

                    bool _isSousa = false;

                    if (row.Count >= 2)
                    {
                        // Only the exact text "True", as bool.ToString writes it, sets the flag;
                        // anything else reads as false.
                        if(row[1] == bool.TrueString)
                        {
                            _isSousa = true;
                        }
                    }

                    string _sral = row.Count >= 3 ? row[2] : string.Empty;
                    string _symbol = row.Count >= 4 ? row[3] : string.Empty;

                    int _msgId = 0;

                    if (row.Count >= 5)
                    {
                        // A missing or non-numeric field leaves MsgID at 0, since TryParse sets 0
                        // on failure.
                        int.TryParse(row[4], out _msgId);
                    }

                    string _msg = row.Count >= 6 ? row[5] : string.Empty;

                    // The header row matches all four names and is skipped; a data row is skipped
                    // as well if any one of these fields equals its header name, such as a Symbol
                    // of exactly "Symbol".
                    if (_time != _ListHeader[0] && _sral != _ListHeader[2] && _symbol != _ListHeader[3] && _msg != _ListHeader[5])
                    {
                        LocalMsgLogModel newModel = new LocalMsgLogModel(_time, _isSousa, _sral, _symbol, _msgId, _msg);
                        lstMsgModel.Add(newModel);
                    }
                }
            }

            return lstMsgModel;
        }
    }
}
