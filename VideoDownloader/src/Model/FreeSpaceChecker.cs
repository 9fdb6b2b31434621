using System;
using System.IO;
using VideoDownloader.Enums;
using VideoDownloader.Model.Parsing;

namespace VideoDownloader.Model
{
    /// <summary>
    /// Checks that the output folder's drive and the temporary folder's drive each have room for the
    /// estimated download. It lives beside FreeSpaceCheckingResult, which the app defines.
    /// </summary>
    public class FreeSpaceChecker
    {
        private readonly DriveInfo _outputDrive;
        private readonly DriveInfo _tempDrive;
        private readonly double _neededSpace;

        /// <summary>Throws ArgumentException when the output path names no drive.</summary>
        public FreeSpaceChecker(VideoSelectionResult result, Link link)
        {
            if (result == null || link == null || string.IsNullOrEmpty(result.OutputPath))
                throw new ArgumentException("A selection with an output path and a link is needed");
            _outputDrive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(result.OutputPath)));
            _tempDrive = new DriveInfo(Path.GetPathRoot(Path.GetTempPath()));
            _neededSpace = new OutputSizeEstimator().VideoSize(new[] { link });
        }

        public FreeSpaceCheckingResult Check()
        {
            if (_outputDrive.AvailableFreeSpace < _neededSpace)
                return FreeSpaceCheckingResult.NoFreeSpaceOnOutputPath;
            if (_tempDrive.AvailableFreeSpace < _neededSpace)
                return FreeSpaceCheckingResult.NoFreeSpaceOnTempPath;
            return FreeSpaceCheckingResult.EnoughFreeSpace;
        }
    }
}
