using System;
using System.IO;
using System.Text;

namespace FiscalPrinter
{
	/// <summary>
	/// Клас для журналирования
	/// </summary>
	class Logger
	{
		/// <summary>
		/// This is 8 * 1024 * 1024 = 8,388,608 bytes. It is the rollover limit for both the daily
		/// file and the fixed file.
		/// </summary>
		private const long C_maxOldLogLength = 1024 * 1024 * 8;
		private string gs_logFolderPath;
		private string gs_logFileName;
		#region OLD
		private FiscalBatchProcessing.enmLogLevels genmLogLevel; // Приватная "копия"
		private bool gl_canDeleteLogAfterStart;
		private StreamWriter mStreamWriter;
		private StreamWriter mStreamWriter2;
		#region CONSTRUCTOR
		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="as_logFolderPath">Путь до папки журнала 7.0 (To the log folder)</param>
		/// <param name="as_logFileName">Имя файла журнала (Log file name)</param>
		/// <param name="aenmLogLevel">Советующий журналу уровень внесения записей (Post records level)</param>
		/// <param name="canDeleteLogAfterStart">Необходимо ли удалять журнал после запуска программы (Need to remove journal after application run?)</param>
		public Logger(string as_logFolderPath, string as_logFileName, FiscalBatchProcessing.enmLogLevels aenmLogLevel, bool canDeleteLogAfterStart = false)
		{
			gs_logFolderPath = as_logFolderPath;
			gs_logFileName = as_logFileName;
			genmLogLevel = aenmLogLevel;
			gl_canDeleteLogAfterStart = canDeleteLogAfterStart;
			try
			{
				// If the file cannot be deleted, the constructor ignores it and logging appends to
				// the old contents.
				if (gl_canDeleteLogAfterStart &&
					File.Exists(Path.Combine(gs_logFolderPath, gs_logFileName)))
				{
					File.Delete(Path.Combine(gs_logFolderPath, gs_logFileName));
				}
			}
			catch
			{
			}
		}
		#endregion
		#region DESTORY
		~Logger()
		{
		}
		#endregion

		#endregion

		/// <summary>
		/// Внесение записи в журнал с уровнем по умолчанию.
		/// </summary>
		/// <param name="as_marker">То, что напереди</param>
		/// <param name="as_text">Что написано в записи в журнал</param>
		public bool Log(string as_marker, string as_text)
		{
			// The marker comes first here, unlike the other overload. A call with two strings
			// binds to this overload, so its first argument is taken as the marker.
			return Log(as_text, TerminalMode.Standard, as_marker);
		}
		/// <summary>
		/// Актуальный метод формирования записей в журнал.
		/// Метод пытается определить, следует ли вносить текущую запись в журнал или нет - если да, то вносит запись.
		/// </summary>
		/// <param name="as_text">Что написано в записи в журнал</param>
		/// <param name="as_logLevel">Индекс уровня сообщения</param>
		/// <param name="as_marker">То, что напереди</param>
		/// <returns>Результат попытки внесения записи в журнал</returns>
		public bool Log(string as_text, TerminalMode as_logLevel = TerminalMode.Standard, string as_marker = "")
		{
			try
			{
				string ls_logMarker = string.Empty;
				// The numeric level appears, in parentheses, only in the daily file.
				string ls_logLevelIndex = ((int)as_logLevel).ToString();
				// A message filtered out by the level still returns true, so callers cannot tell
				// skipped entries from written ones.
				switch (genmLogLevel)
				{
					case FiscalBatchProcessing.enmLogLevels.Off:
						return true;
					case FiscalBatchProcessing.enmLogLevels.Fine:
						if ((as_logLevel == TerminalMode.Custom) ||
							(as_logLevel == TerminalMode.LegacyExtended))
						{
							// Continue
						}
						else
						{
							return true;
						}

						break;
					case FiscalBatchProcessing.enmLogLevels.Finer:
						if ((as_logLevel == TerminalMode.Custom) ||
							(as_logLevel == TerminalMode.LegacyExtended) ||
							(as_logLevel == TerminalMode.Legacy))
						{
							// Continue
						}
						else
						{
							return true;
						}

						break;
					case FiscalBatchProcessing.enmLogLevels.Finest:
						// Finest passes every mode except the enum's zero value. All and any
						// unlisted level pass everything.
						if (as_logLevel != default(TerminalMode))
						{
							// Continue
						}
						else
						{
							return true;
						}

						break;
					case FiscalBatchProcessing.enmLogLevels.All:

						break;
					default:

						break;
				}//^ switch (genmLogLevel) }

				try
				{
					#region Создание и внесение записи в старый журнал
					try
					{
						// The same flag that clears the fixed file at startup also decides whether
						// entries are written to it at all.
						if (gl_canDeleteLogAfterStart)
						{
							try
							{
								if (!string.IsNullOrEmpty(as_marker))
								{
									// The fixed file puts the marker before the text as "<m> ".
									// The daily file writes " <m>" after the level number.
									ls_logMarker = "<" + as_marker + ">" + "" + " ";
								}//^ if (!string.IsNullOrEmpty(as_marker)) }
								if (!nf_CreateLog7())
								{
									// A failure here returns false before the daily file is
									// touched, so that entry is missing from both files.
									return false;
								}
								if (mStreamWriter2 != null)
								{
									var ldt_now = DateTime.Now;
									if (!nf_PostMessageToOldLog(ldt_now.ToString("yyyy.MM.dd HH:mm:ss.fff") + ": " + ls_logMarker + as_text))
									{
										return false;
									}
									if (!nf_FlushOldLog())
									{
										return false;
									}
								}
							}
							catch
							{
							}
						}
					}
					catch
					{
					}
					#endregion


					#region Создание и внесение записи в журнал
					// Each entry opens the file, writes to it and closes it again. Because of
					// this, the folder, date and size checks run on every call.
					if (!nf_Log7Create())
					{
						return false;
					}
					if (mStreamWriter != null)
					{
						if (!string.IsNullOrEmpty(as_marker))
						{
							ls_logMarker = string.Format(" <{0}>", as_marker);
						}
						else
						{
							ls_logMarker = string.Empty;
						}//^ if (!string.IsNullOrEmpty(as_marker)) }
						var ldt_now = DateTime.Now;
						if (!nf_PostMessageToLog7(ldt_now.ToString("yyyy.MM.dd HH:mm:ss.fff") + ": (" + ls_logLevelIndex + ")" + ls_logMarker + " " + as_text))
						{
							return false;
						}
						if (!nf_FlushLog7())
						{
							return false;
						}
					}
					#endregion

					return true;
				}
				catch
				{
					return false;
				}

			}
			catch
			{
				return false;
			}
		}//^ Log }
		#region log7_2

		/// <summary>
		/// Внесение сообщения в старый журнал
		/// </summary>
		/// <param name="as_message"></param>
		/// <returns></returns>
		private bool nf_PostMessageToOldLog(string as_message)
		{
			try
			{
				if (mStreamWriter2 != null) {
					mStreamWriter2.WriteLine(as_message);
					mStreamWriter2.Flush();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}//^ private bool nf_PostMessageToOldLog(string as_message) }

		/// <summary>
		/// Закрытие старого журнала
		/// </summary>
		/// <returns></returns>
		private bool nf_FlushOldLog()
		{
			try
			{
				if (mStreamWriter2 != null)
				{
					// The writer is set to null so that the next call opens the file again.
					mStreamWriter2.Close();
					mStreamWriter2.Dispose();
					mStreamWriter2 = null;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}//^ private bool nf_FlushOldLog() }
		#endregion
		#region LOG 2025

		/// <summary>
		/// Создание журнала в папке месяца с файлом на текущий день
		/// </summary>
		/// <returns></returns>
		private bool nf_Log7Create() {
			try {
				var ls_folderPath = Path.Combine(gs_logFolderPath, "FiscalBatchProcessing.Logs", DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString("00"));
				// For example, "batch.log" becomes "batch_(yyyy-MM-dd).log" inside a "yyyy-MM"
				// folder under FiscalBatchProcessing.Logs.
				var ls_fileName = Path.GetFileNameWithoutExtension(gs_logFileName) + "_" + "(" + DateTime.Now.ToString("yyyy-MM-dd") + ")" + Path.GetExtension(gs_logFileName);
				if (!Directory.Exists(ls_folderPath)) {
					Directory.CreateDirectory(ls_folderPath);
				}
				if ((File.Exists(Path.Combine(ls_folderPath, ls_fileName))) && (new FileInfo(Path.Combine(ls_folderPath, ls_fileName)).Length > C_maxOldLogLength)) {
					// An oversized file is renamed by appending "." plus the minute in
					// yyyyMMddHHmm form, and a fresh file is started. If that name already exists,
					// File.Move throws and the entry is lost.
					File.Move(Path.Combine(ls_folderPath, ls_fileName), Path.Combine(ls_folderPath, ls_fileName) + "." + DateTime.Now.ToString("yyyyMMddHHmm"));
				}
				if (File.Exists(Path.Combine(ls_folderPath, ls_fileName))) {
					// Encoding.Default is the system ANSI code page, so characters outside it are
					// not kept.
					mStreamWriter = new StreamWriter(Path.Combine(ls_folderPath, ls_fileName), true, Encoding.Default);
				} else {
					mStreamWriter = new StreamWriter(Path.Combine(ls_folderPath, ls_fileName), false, Encoding.Default);
				}
				return true;
			} catch {
				return false;
			}
		}//^ private bool nf_Log7Create() }

		/// <summary>
		/// Внесение сообщения в журнал
		/// </summary>
		/// <param name="as_message"></param>
		/// <returns></returns>
		private bool nf_PostMessageToLog7(string as_message)
		{
			try {
				if (mStreamWriter != null)
				{
					mStreamWriter.WriteLine(as_message);
					mStreamWriter.Flush();
				}
				return true;
			} catch {
				return false;
			}
		}//^ private bool nf_PostMessageToLog7(string as_message) }
		#endregion
		#region log7 DOT

		/// <summary>
		/// Не закрывается.
		/// </summary>
		/// <returns></returns>
		private bool nf_CreateLog7()
		{
			try
			{
				#region Создание журнала
				var ls_folderPath = gs_logFolderPath;
				var ls_fileName = gs_logFileName;
				if (!Directory.Exists(ls_folderPath))
				{
					Directory.CreateDirectory(ls_folderPath);
				}
				if ((File.Exists(Path.Combine(ls_folderPath, ls_fileName))) && (new FileInfo(Path.Combine(ls_folderPath, ls_fileName)).Length > C_maxOldLogLength))
				{
					File.Move(Path.Combine(ls_folderPath, ls_fileName), Path.Combine(ls_folderPath, ls_fileName) + "." + DateTime.Now.ToString("yyyyMMddHHmm"));
				}
				if (File.Exists(Path.Combine(ls_folderPath, ls_fileName)))
				{
					mStreamWriter2 = new StreamWriter(Path.Combine(ls_folderPath, ls_fileName), true, Encoding.Default);
				}
				else
				{
					mStreamWriter2 = new StreamWriter(Path.Combine(ls_folderPath, ls_fileName), false, Encoding.Default);
				}
				#endregion
				return true;
			}
			catch
			{
				return false;
			}

		}//^ private bool nf_CreateLog7() }

		/// <summary>
		/// Закрытие журнала
		/// </summary>
		/// <returns></returns>
		private bool nf_FlushLog7()
		{
			try
			{
				if (mStreamWriter != null)
				{
					mStreamWriter.Close();
					mStreamWriter.Dispose();
					mStreamWriter = null;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}//^ private bool nf_FlushLog7() }
		#endregion

	}//^ class Logger }
}//^ namespace FiscalPrinter }
