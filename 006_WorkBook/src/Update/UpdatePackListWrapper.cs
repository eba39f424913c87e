/*
 * Loads the catalogue of update packs: a zipped Access file is downloaded or read from disk and
 * unzipped into a GUID-named temp folder, which is deleted right after reading. LoadDataFromFile
 * fills two lists, releases from UpdPackReleasePatchList and check procedures from
 * UpdPackCheckProcedure. Any read error is rethrown as UpdatePackInvalidFileException, and a
 * failed download throws UpdatePackLoadExecption. Both lists are exposed as the live List objects,
 * and Dispose only clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using System.Data.OleDb;

namespace WorkBook.Update
{
    public partial class UpdatePackListWrapper : IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof(UpdatePackListWrapper));

        /// <summary>
        /// A single fixed location not tied to any build; it is used by the parameterless
        /// constructor.
        /// </summary>
        const string UpdatePackURL = "http://files.example/packlist.zip";

        /// <summary>
        /// Created once and refilled in place, so a reference a caller already holds shows the
        /// contents of the latest load.
        /// </summary>
        private List<UpdatePackRelease> _UpdatePackReleaseList = new List<UpdatePackRelease>();

        public List<UpdatePackRelease> UpdatePackReleaseList
        {
            get { return _UpdatePackReleaseList; }
        }

        private List<UpdatePackCheckProcudure> _UpdatePackCheckProcudureList = new List<UpdatePackCheckProcudure>();
        public List<UpdatePackCheckProcudure> UpdatePackCheckProcudureList
        {
            get { return _UpdatePackCheckProcudureList; }
        }

        public UpdatePackListWrapper()
        {
            UpdatePackListURL(new Uri(UpdatePackURL));
        }

        public UpdatePackListWrapper(string filePath)
        {
            log.DebugFormat("Opening Update pack list from: {0}", filePath);
            UpdatePackListFilePath(filePath);
        }

        public UpdatePackListWrapper(Uri url)
        {
            log.DebugFormat("Downloading Update pack list from url: {0}", url); 
            UpdatePackListURL(url);
        }

        private void UpdatePackListURL(Uri url)
        {
            // GetTempFileName makes a unique empty file for the download; the finally block
            // deletes it whether or not the load succeeds.
            string tempName = Path.GetTempFileName();
            try
            {
                if (!Web.DownloadFile(url.AbsoluteUri, tempName))
                    throw new UpdatePackLoadExecption(String.Format("Could not download file from: {0}", url.AbsoluteUri));
                UpdatePackListFilePath(tempName);
            }
            finally
            {
                File.Delete(tempName);
            }
        }

        private void UpdatePackListFilePath(string filePath)
        {
            // The extraction folder is only needed while reading, so the finally below deletes it
            // even when loading throws.
            string tempPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
            try
            {
                Zip.UnZip(filePath, tempPath);
                // Single throws unless exactly one file was extracted.
                LoadDataFromFile(Directory.GetFiles(tempPath).Single());
            }
            finally
            {
                Directory.Delete(tempPath, true);
            }
        }

        private void LoadDataFromFile(string filePath)
        {
            // Both lists are cleared first, so a read that fails partway leaves only the rows read
            // before the error.
            _UpdatePackReleaseList.Clear();
            _UpdatePackCheckProcudureList.Clear();
            try
            {
                using (OleDbConnection con = new OleDbConnection(String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", filePath)))
                {
                    con.Open();
                    using (var com = new OleDbCommand(String.Empty, con))
                    {
                        com.CommandText = "select * from UpdPackReleasePatchList";
                        // One command object is reused for both queries, so the first reader is
                        // closed before the second query runs.
                        var reader = com.ExecuteReader();
                        while (reader.Read())
                        {
                            UpdatePackRelease release = new UpdatePackRelease();
                            release.BuildNo = (int)reader["BuildNo"];
                            release.BuildPatch = (int)reader["BuildPatch"];
                            // An empty BuildDate becomes DateTime.MinValue, and an empty Comment
                            // or SLVersion becomes null; the other columns must not be null.
                            release.BuildDate = reader["BuildDate"] is DBNull ? DateTime.MinValue : (DateTime)reader["BuildDate"];
                            release.FromMinBuildNo = (int)reader["FromMinBuildNo"];
                            release.Comment = reader["Comment"] is DBNull ? null : (string)reader["Comment"];
                            release.IsActive = (bool)reader["IsActive"];
                            // The integer StatusId is cast straight to the enum; values outside 1
                            // to 6 are kept and print as plain numbers.
                            release.Status = (UpdatePackRelease.StatusCode)reader["StatusId"];
                            release.SLVersion = reader["SLVersion"] is DBNull ? null : (string)reader["SLVersion"];
                            _UpdatePackReleaseList.Add(release);
                        }
                        reader.Close();

                        com.CommandText = "select * from UpdPackCheckProcedure";
                        reader = com.ExecuteReader();
                        while (reader.Read())
                        {
                            // SpCode is the only nullable column here, mapped to an empty string;
                            // a null in any other column makes its cast throw.
                            UpdatePackCheckProcudure upp = new UpdatePackCheckProcudure()
                            {
                                FromBuildNo = (int)reader["FromBuildNo"],
                                ToBuildNo = (int)reader["ToBuildNo"],
                                SPName = (string)reader["SpName"],
                                SPCode = reader["SpCode"] is DBNull ? String.Empty : (string)reader["SpCode"],
                                IsActive = (bool)reader["IsActive"],
                                UpdateDate = (DateTime)reader["UpdateDate"],
                                UpdateType = (int)reader["UpdateType"]
                            };
                            _UpdatePackCheckProcudureList.Add(upp);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the new exception gets no InnerException, so the
                // original type and stack trace are lost.
                throw new UpdatePackInvalidFileException(ex.Message);
            }

        }

        /// <summary>
        /// One row of UpdPackReleasePatchList.
        /// </summary>
        public class UpdatePackRelease
        {
            public enum StatusCode
            {
                Stable = 1,
                Preview = 2,
                Beta = 3,
                Alpha = 4,
                Abandoned = 5,
                Intermediary = 6
            }

            public int BuildNo { get; set; }
            public int BuildPatch { get; set; }
            public DateTime BuildDate { get; set; }
            public int FromMinBuildNo { get; set; }
            public string Comment { get; set; }
            public bool IsActive { get; set; }
            public StatusCode Status { get; set; }
            public string SLVersion { get; set; }

            /// <summary>
            /// Example: build 512, patch 7, status Stable gives "512.7 Stable" followed by the date
            /// in the current culture's short format; a missing date shows DateTime.MinValue.
            /// </summary>
            public string DisplayText { get { return String.Format("{0}.{1} {2} {3}", BuildNo, BuildPatch, Status, BuildDate.ToShortDateString()); } }
            public override string ToString() { return DisplayText; }
        }

        /// <summary>
        /// One row of UpdPackCheckProcedure, held in public fields instead of properties.
        /// </summary>
        public class UpdatePackCheckProcudure
        {
            public int FromBuildNo;
            public int ToBuildNo;
            public String SPName;
            public String SPCode;
            public bool IsActive;
            public DateTime UpdateDate;
            public int UpdateType;
        }

        public void Dispose()
        {
            // Only clears the lists; the temp files were already deleted during loading.
            _UpdatePackCheckProcudureList.Clear();
            _UpdatePackReleaseList.Clear();
        }
    }
}
