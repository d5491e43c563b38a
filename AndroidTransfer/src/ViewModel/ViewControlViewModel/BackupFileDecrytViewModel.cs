/*
 * Drives the password check and decryption of a phone backup, then reports progress, status text
 * and completion to the view. StartDecrypt picks a decryptor from CrackParaModel.IsModel4,
 * verifies the password, and calls StartUnlockBackupFiles. That method prepares a BackupUnlock\001
 * folder beside the backup, subscribes to the decryptor's events and runs it; DecriptionAbove4
 * first gets its file keys from the decrypted manifest database. The fields _result, DecryptPath
 * and isSuccessful are shared by these methods and the event handlers, and the completion handler
 * raises DecryptComplateEvent and closes decryptControl.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using AndroidTransfer.Model;
using AndroidTransfer.Model.BackupModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl.BackupListControl;
using calriVio.Core.BackupDecryption;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
	public class BackupFileDecrytViewModel : ViewModelBase
	{
		public delegate void DecryptComplateHandle();

		public delegate void DecryptErrorHandle();

		public delegate void DecryptProgressHandle(double value);

		private bool _isBtnEnabled = true;

		private CrackParaModel currentCrackModel;

		public AbstractDecription decription;

		public BackupFileDecryptView decryptControl;

		public BackupDataModel BackupItem { get; internal set; }

		public bool IsBtnEnabled
		{
			get { return _isBtnEnabled; }
			set
			{
				_isBtnEnabled = value;
				OnPropertyChanged("IsBtnEnabled");
			}
		}

		public string DecryptPath = "";
		public DecryptComplateHandle DecryptComplateEvent;
		public DecryptErrorHandle DecryptErrorEvent;
		public DecryptProgressHandle DecryptProgressEvent;
		private string _backupPath = "";
		/// <summary>
		/// Three states: false means failure, null means the password was accepted and decryption
		/// is running, and true means completion with no error reported.
		/// </summary>
		private bool? _result = false;
		/// <summary>
		/// Set only by the completion handler, and only when _result ends up true.
		/// </summary>
		public bool isSuccessful;

		private bool isUnlocking;

		public bool IsUnlocking
		{
			get { return isUnlocking; }
			set
			{
				// Setting IsUnlocking also sets the button to the opposite state, so the button is
				// disabled while unlocking.
				isUnlocking = value;
				IsBtnEnabled = !value;
				OnPropertyChanged("IsUnlocking");
			}
		}

		private double unlockPropgress;

		public double UnlockPropgress
		{
			get { return unlockPropgress; }
			set
			{
				unlockPropgress = value;
				OnPropertyChanged("UnlockPropgress");
			}
		}

		private string unlockErrorText;

		public string UnlockErrorText
		{
			// The field holds a resource key, and the getter returns the localized text for that
			// key.
			get { return LanguageResManager.GetResourceValue(unlockErrorText); }
			set
			{
				unlockErrorText = value;
				OnPropertyChanged("UnlockErrorText");
			}
		}

		private bool isWaitting;

		public bool IsWaitting
		{
			get { return isWaitting; }
			set
			{
				isWaitting = value;
				OnPropertyChanged("IsWaitting");
			}
		}

		private Brush brushErrorFroground;

		public Brush BrushErrorFroground
		{
			get { return brushErrorFroground; }
			set
			{
				brushErrorFroground = value;
				OnPropertyChanged("BrushErrorFroground");
			}
		}

		public BackupFileDecrytViewModel(CrackParaModel crackModel, BackupDataModel backupDataModel)
		{
			currentCrackModel = crackModel;
			_backupPath = currentCrackModel.BackupPath;
			BackupItem = backupDataModel;
		}

		/// <summary>
		/// 开始解密
		/// </summary>
		/// <param name="password"></param>
		public bool StartDecrypt(string password)
		{
			IsUnlocking = true;
			IsWaitting = true;

			if (currentCrackModel.IsModel4)
				decription = new DecriptionAbove4(_backupPath);
			else
				decription = new DecriptionBelow4(_backupPath);

			CreateTip("BL_UnlockView_CheckPassward", false);
			// The password is trimmed before it is verified, so any leading or trailing spaces are
			// ignored.
			if (CheckPassWord(password.Trim()))
			{
				_result = true;
			}

			if (_result == true)
			{
				// Null marks the run as in progress, so the completion handler treats it as
				// success unless the error handler has set it to false in the meantime.
				_result = null;
				CreateTip("BL_UnlockView_Unlocking", false);
				// This runs synchronously, so completion or error handlers can run before
				// StartDecrypt returns.
				StartUnlockBackupFiles();
			}
			else
			{
				IsWaitting = false;
				BrushErrorFroground =
					(Brush) new BrushConverter().ConvertFromString("#D72F2F");
				CreateTip("BL_UnlockView_error", true);
			}

			IsUnlocking = false;
			LogMessager.WriteInfo("Unlock backup file result: " + _result);
			// Returns true unless _result is false, meaning the password was accepted and no error
			// has set it to false.
			return _result != false;
		}

		private void CreateTip(string textKey, bool isError)
		{
			// Runs on the main thread because the bound properties may be set from the decryptor's
			// worker context; errors show in red (#D72F2F) and progress messages in gray
			// (#808080).
			FunctionInvoke.InvokeByMainThread(() =>
			{
				UnlockErrorText = textKey;
				if (isError)
				{
					BrushErrorFroground =
						(Brush) new BrushConverter().ConvertFromString("#D72F2F");
				}
				else
				{
					BrushErrorFroground =
						(Brush) new BrushConverter().ConvertFromString("#808080");
				}
			});
		}

		/// <summary>
		/// 验证密码
		/// </summary>
		/// <param name="str"></param>
		private bool CheckPassWord(string str)
		{
			var result = false;
			// Returns false when no decryptor exists, in the same way as for a wrong password.
			if (decription != null && decription.VerifyPassword(str))
			{
				result = true;
			}
			return result;
		}

		#region 解密备份文件内容

		/// <summary>
		/// 开始解密备份文件
		/// </summary>
		public void StartUnlockBackupFiles()
		{
			var unlockPath = GetUnlockFolder();
			// Decryption runs only when the unlock folder can be deleted first; if that fails, the
			// run is marked as failed.
			if (Tools.TryDeleteFolder(unlockPath))
			{
				try
				{
					// Only the major version counts: "9.3.5" gives 9 (flag false), and "10.2"
					// gives 10 (flag true). A null or malformed IOSVersion throws, and the catch
					// below turns that into a failure.
					var ios_version = Version.Parse(BackupItem.IOSVersion).Major;
					if (ios_version >= 10)
					{
						decription.isOverTenVersion = true;
					}
					else
						decription.isOverTenVersion = false;

					DecryptPath = unlockPath;
					decription.targetDir = unlockPath;
					// The handlers are attached before DoDecription so that events raised during
					// the run reach this view model. They are detached again below once the run
					// returns.
					decription.ProgressCompletedEvent += decription_ProgressCompletedEvent;
					decription.ProgressErrorEvent += decription_ProgressErrorEvent;
					decription.ProgressDetailEvent += decription_ProgressDetailEvent;
					if (decription is DecriptionAbove4)
					{
						// The manifest and plist files are copied into the unlock folder first,
						// because ManifestTool decrypts the manifest database there before reading
						// the keys.
						GetCopyManifest(unlockPath);
						var tool = ManifestTool.CreateInstence();
						tool.BackupPath = _backupPath;
						tool.UnlockPath = unlockPath;
						tool.DecryptManifestDB(unlockPath, decription);
						var keys = tool.GetUnlockFileKeys();
						// With no keys, DoDecription is not called and the run is marked as failed
						// here.
						if (keys != null && keys.Count > 0)
						{
							decription.DoDecription(keys);
						}
						else
						{
							BrushErrorFroground =
								(Brush)
								new BrushConverter().ConvertFromString("#D72F2F");
							CreateTip("BL_UnlockView_error_failed", true);
							_result = false;
							IsWaitting = false;
						}
					}
					else
					{
						decription.DoDecription();
					}

					decription.ProgressCompletedEvent -= decription_ProgressCompletedEvent;
					decription.ProgressErrorEvent -= decription_ProgressErrorEvent;
					decription.ProgressDetailEvent -= decription_ProgressDetailEvent;
				}
				catch (Exception ex)
				{
					// Any exception during setup or decryption becomes a failure: the wait
					// indicator is hidden, an error tip is shown, and the stack trace is logged.
					IsWaitting = false;
					CreateTip("BL_UnlockView_error_exeption", true);
					_result = false;
					LogMessager.Write(string.Format("Decription Exception: strack:{0},\n Messages:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
				}
			}
			else
			{
				IsWaitting = false;
				CreateTip("BL_UnlockView_error_failed", true);
				_result = false;
				LogMessager.WriteInfo("Unlock Backup: failed to delete unlock folder.");
			}
		}
	
		/// <summary>
		/// 拷贝一份Manifest文件在目标路径
		/// </summary>
		/// <param name="targetPath"></param>
		private void GetCopyManifest(string targetPath)
		{
			if (!(Directory.Exists(targetPath)))
			{
				Directory.CreateDirectory(targetPath);
			}

			var path_1 = Path.Combine(_backupPath, "Manifest.mbdb");
			var path_2 = Path.Combine(targetPath, "Manifest.mbdb");
			// Manifest.mbdb is preferred, and Manifest.db is used only if it is absent. Each copy
			// happens only after the old target file has been deleted.
			if (File.Exists(path_1))
			{
				if (Tools.TryDeleteFile(path_2))
				{
					Tools.TryCopyFile(path_1, path_2);
				}
			}
			else
			{
				path_1 = Path.Combine(_backupPath, "Manifest.db");
				path_2 = Path.Combine(targetPath, "Manifest.db");
				if (File.Exists(path_1))
				{
					if (Tools.TryDeleteFile(path_2))
					{
						Tools.TryCopyFile(path_1, path_2);
					}
				}
			}

			var path_3 = Path.Combine(_backupPath, "Manifest.plist");
			var path_4 = Path.Combine(targetPath, "Manifest.plist");
			if (Tools.TryDeleteFile(path_4))
			{
				Tools.TryCopyFile(path_3, path_4);
			}

			var path_5 = Path.Combine(_backupPath, "Info.plist");
			var path_6 = Path.Combine(targetPath, "Info.plist");
			if (Tools.TryDeleteFile(path_6))
			{
				Tools.TryCopyFile(path_5, path_6);
			}
		}

		/// <summary>
		/// 获取解密文件所在路径
		/// </summary>
		/// <returns></returns>
		private string GetUnlockFolder()
		{
			// A backup at C:\B\abc gives C:\B\BackupUnlock\001; both levels are created if they
			// are missing.
			var path = Path.Combine(Path.GetDirectoryName(_backupPath), "BackupUnlock");
			if (!(Directory.Exists(path)))
			{
				Directory.CreateDirectory(path);
			}
			path = Path.Combine(path, "001");
			if (!(Directory.Exists(path)))
				Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// 更新解密进度
		/// </summary>
		/// <param name="currentFile">当前文件</param>
		/// <param name="totalFiles">文件总数</param>
		private void decription_ProgressDetailEvent(int currentFile, int totalFiles)
		{
			IsWaitting = false;
			// The value is a fraction rounded to two places, for example 37 of 150 gives 0.2467,
			// then 0.25, which shows as 25. Zero progress is skipped, and a zero total gives NaN
			// or infinity, which the range check rejects.
			var p = Math.Round((double) currentFile/(double) totalFiles, 2);
			if (p > 0 && p <= 100)
			{
				UnlockPropgress = p*100;
			}
		}
		/// <summary>
		/// 解密出现错误
		/// </summary>
		void decription_ProgressErrorEvent()
		{
			// This handler does not unsubscribe; setting _result to false makes the later
			// completion handler clear DecryptPath.
			CreateTip("BL_UnlockView_error_failed", true);
			if (DecryptErrorEvent != null)
				DecryptErrorEvent();
			_result = false;
			LogMessager.WriteInfo("Unlock backup failed.");

		}

		/// <summary>
		/// 解密完成
		/// </summary>
		void decription_ProgressCompletedEvent()
		{
			// Unsubscribing here stops any later events from this decryptor from reaching these
			// handlers; the repeated removal after DoDecription returns has no further effect.
			decription.ProgressCompletedEvent -= decription_ProgressCompletedEvent;
			decription.ProgressErrorEvent -= decription_ProgressErrorEvent;
			decription.ProgressDetailEvent -= decription_ProgressDetailEvent;
			// A null value means no error arrived during the run, so it counts as success; after
			// this step the casts below cannot fail.
			if (!_result.HasValue)
				_result = true;
			if ((bool) _result == false)
			{
				// Clearing the path keeps callers from using partial output after a failure.
				DecryptPath = "";
			}
			else if ((bool) _result == true)
			{
				isSuccessful = true;
				LogMessager.WriteInfo("Unlock backup Success.");
			}
			if (DecryptComplateEvent != null)
				DecryptComplateEvent();
			if (Application.Current != null)
			{
				// The view is closed through the application dispatcher because this handler may
				// be called off the UI thread.
				Application.Current.Dispatcher.Invoke(() =>
				{
					if (decryptControl != null)
						decryptControl.Close();
				});
			}
		}

		/// <summary>
		/// 取消解密
		/// </summary>
		public void StopUnlock()
		{
			if (decription != null)
			{
				// The handlers are detached before cancelling, so a cancelled run neither raises
				// DecryptComplateEvent nor closes the view through this view model.
				decription.ProgressCompletedEvent -= decription_ProgressCompletedEvent;
				decription.ProgressErrorEvent -= decription_ProgressErrorEvent;
				decription.ProgressDetailEvent -= decription_ProgressDetailEvent;
				decription.CancelProgress();
			}
		}
		#endregion
	}
}
