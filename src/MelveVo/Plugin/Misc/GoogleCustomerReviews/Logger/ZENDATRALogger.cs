/*
 * Writes timestamped debug messages for the plugin to one text file in the plugin's log folder,
 * and lets callers read, clear or locate that file. The constructor resolves the platform file
 * provider and fixes the path once, and every later call uses it. Messages are written only when
 * debug output was enabled at construction. The I/O methods swallow all exceptions, so they never
 * throw to the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Logger
{
    public class ZENDATRALogger
    {
        #region Fields
        private readonly INopFileProvider _fileProvider;
        private readonly bool _showDebugInfo;
        private string _systemName;
        private string _logFilePath;

        #endregion

        #region Ctor

        /// <summary>
        /// With no argument, showDebugInfo is false and every message is discarded.
        /// </summary>
        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            _showDebugInfo = showDebugInfo;

            _systemName = PluginDefaults.SystemName;

            // The fallback below applies only when nothing is left after the prefix is stripped.
            _systemName = _systemName.Replace("MelveVo.Plugin.Misc.", "");

            if (_systemName == null || _systemName.Length == 0)
            {
                _systemName = "MelveVo.Misc.GoogleCustomerReviews";
            }

            // A system name of "GoogleCustomerReviews" maps to
            // ~/Plugins/MelveVo/Logs/GoogleCustomerReviews_log.txt.
            _logFilePath = _fileProvider.MapPath("~/Plugins/MelveVo/Logs/" + _systemName + "_log.txt");
        }

        #endregion

        #region Public methods

        public async Task LogMessageAsync(string message)
        {
            try
            {
                if (!this._showDebugInfo)
                {
                    return;
                }

                // The timestamp uses day.month.year with 24-hour time and sits on its own line,
                // with the message on the next.
                message = string.Format("{0} {1}{2}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), Environment.NewLine, message);

                try
                {
                    if (_fileProvider.FileExists(_logFilePath))
                    {
                        // Past 10,485,760 bytes (10 MiB) the file is deleted, so the append below
                        // starts a fresh file. A failed check or delete is ignored, and the write
                        // still goes ahead.
                        if (_fileProvider.FileLength(_logFilePath) > 10485760L)
                        {
                            _fileProvider.DeleteFile(_logFilePath);
                        }
                    }
                }
                catch { }

                FileStream file = null;

                try
                {
                    // Append creates the file if it is missing, and FileShare.Read lets others
                    // read the log during the write.
                    file = new FileStream(this._logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);

                    using (var writer = new StreamWriter(file))
                    {
                        await writer.WriteLineAsync(message);
                    }
                }
                finally
                {
                    if (file != null)
                    {
                        file.Dispose();
                    }
                }
            }
            catch { }
        }

        public void ClearLogFile()
        {
            try
            {
                if (!_fileProvider.FileExists(_logFilePath)) { return; }

                _fileProvider.DeleteFile(_logFilePath);
            }
            catch { }
        }

        public string GetLogFilePath()
        {
            return _logFilePath;
        }

        public async Task<byte[]> ReadAllBytesAsync()
        {
            try
            {
                if (_fileProvider.FileExists(_logFilePath))
                {
                    return await _fileProvider.ReadAllBytesAsync(_logFilePath);
                }
                else
                {
                    // Null is returned both for a missing file and, through the catch, for a
                    // failed read, so callers must check for it.
                    return default(byte[]);
                }
            }
            catch { return default(byte[]); }
        }

        #endregion
    }
}
