/*
 * Base for upgrade steps that apply an update package to the master database. Process checks the
 * database name, locates the package and stores its path in PackagePath. It then runs the
 * subclass's InternalProcess with security and proxies disabled while a KeepAliveTimer runs. On
 * success it stamps the database's ConversionDate property with the current time. Any exception
 * from that block is reported and turned into ProcessingResult.Failed, and subclasses may call
 * PrintMessages to tally installer messages by level.
 */
using Sitecore.Data;
using Sitecore.Diagnostics;
using Sitecore.StringExtensions;
using Sitecore.UpgradeFramework.Diff.Installer;
using Sitecore.UpgradeFramework.Diff.Utils;
using Sitecore.V6DBConversion.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using Sitecore.SecurityModel;

namespace Sitecore.V6DBConversion.Processors
{
	public abstract class UpgradePackageBase
	{
		#region FIELDS
		public static readonly string DatabasePropertyName = "ConversionDate";
		protected readonly DiffInstaller DiffInstaller = new DiffInstaller(Sitecore.UpgradeFramework.Diff.Installer.Utils.UpgradeAction.Upgrade);
		protected readonly IOutput output;
		protected readonly string databaseName;
		private int errorsCount;
		private int messagesCount;
		private int collisionsCount;
		private int warningsCount;
        #endregion

		protected UpgradePackageBase(IOutput output, string databaseName)
		{
			this.output = output;
			this.databaseName = databaseName;
		}

		public ProcessingResult Process()
		{
            Assert.IsTrue(databaseName == "master", "Implemented for 'master' database only");

            // Set before InternalProcess runs so subclasses can read it; an empty path aborts with
            // Failed before anything is changed.
            PackagePath = GetPackageNameHelper.GetPackagePath();
            if (String.IsNullOrEmpty(PackagePath))
			{
				output.Error("Cannot find update package by path '{0}'".FormatWith(GetPackageNameHelper.GetExpectedPackagePath()), null);
				return ProcessingResult.Failed;
			}

            using (var keepAliveTimer = new KeepAliveTimer(output))
			{
				try
				{
					using (new SecurityDisabler())
					{
						using (new Sitecore.Data.Proxies.ProxyDisabler())
						{
							InternalProcess();

							var database = Sitecore.Configuration.Factory.GetDatabase(databaseName, true);
							// Written only after InternalProcess returns without throwing, so a
							// failed run leaves the property as it was.
							database.Properties[DatabasePropertyName] = DateUtil.ToIsoDate(DateTime.Now);
						}
					}
				}
				catch (Exception ex)
				{
                    output.Error("Failed to install the update package", ex);
					return ProcessingResult.Failed;
				}
			}

			return ProcessingResult.Successed;
		}

        protected string PackagePath { get; private set; }

		protected abstract void InternalProcess();

		protected void PrintMessages(IEnumerable<ContingencyEntry> messages)
		{
			// Counters are reset on each call, so the totals cover only this batch; entries with
			// any other level are not counted.
			collisionsCount = 0;
			errorsCount = 0;
			messagesCount = 0;
			warningsCount = 0;

			foreach (var entry in messages)
			{
				switch (entry.Level)
				{
					case ContingencyLevel.Collision:
						this.collisionsCount++;
						break;

					case ContingencyLevel.Warning:
						this.warningsCount++;
						break;

					case ContingencyLevel.Error:
						this.errorsCount++;
						break;

					case ContingencyLevel.Info:
						this.messagesCount++;
						break;
				}
			}

			output.Info("Errors: " + this.errorsCount);
			output.Info("Collisions: " + this.collisionsCount);
			output.Info("Warnings: " + this.warningsCount);
			output.Info("Messages: " + this.messagesCount);
		}
	}
}
