/*
 * Holds video info, its links and its duration, and hands them unchanged to a new
 * QualitySelectViewModel on each call.
 */
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Model.Parsing;
using VideoDownloader.ViewModels;
using System;

namespace VideoDownloader.Facades
{
    public class QualitySelectViewModelFacade
    {
        private AbstractInfo _videoInfo;
        private List<Link> _links;
        private TimeSpan _duration;

        public QualitySelectViewModelFacade(AbstractInfo videoInfo, List<Link> links, TimeSpan duration)
        {
            _videoInfo = videoInfo;
            _links = links;
            _duration = duration;
        }

        /// <summary>
        /// Every view model built here receives the same list instance, not a copy of it.
        /// </summary>
        public QualitySelectViewModel CreateQualitySelectViewModel()
        {
            return new QualitySelectViewModel(_videoInfo, _links, _duration);
        }
    }
}
