/*
 * Builds the audio chunk layout for one track of a video URL. Open creates an AudioTableParser,
 * parses its tables, then copies out chunk offsets, per-chunk sample counts, chunk byte sizes and
 * sample sizes, which the properties expose. ConfigThreads calls the parser in the order its lists
 * depend on and returns 1 at the first empty result. It also sums the chunk sizes into TotalSize
 * and lays the chunks end to end to get new start and end positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoDownloader.Interface;

namespace VideoDownloader.TrackDownloaderLib
{
    ///<summary>Задача класса заключается в инициализации класса AudioTableParser,
    ///а также расчете всех необходимых позиций в аудиопотоке.</summary> 
    public class TrackDownloader
    {
        #region Число потоков и список позиция

        /// <summary>
        /// Chunk byte sizes from the parser; null until Open has got past CalcChunkSizeArray.
        /// </summary>
        public List<int> ChunkSize
        {
            get { return chunkSizeArr; }
        }
        public List<int> SampleSizeInfo
        {
            get { return sampleSizesArr; }
        }
        /// <summary>
        /// Returns the stco offsets, which are positions in the source file rather than the packed
        /// positions CalcNewPositions builds; the list is the parser's own object.
        /// </summary>
        public List<int> StartPosition
        {
            get { return chunkOffsetArr; }
        }
        /// <summary>
        /// Sum of ChunkSize in bytes; stays 0 if Open fails before the total is calculated.
        /// </summary>
        public long TotalSize  
        {
            get { return totalAudioSize; }
        }
        #endregion

        #region Конфигурация потоков

        private uint trackID = 2;
        private string videoUrl;
        private int[] fileStartPos;
        private int chunkCount;
        private int sampleCount;
        private AudioTableParser parser;
        private List<int> chunkSizeArr;
        private List<int> chunkOffsetArr;
        private List<int> sampleSizesArr;
        private List<int> samplesToChunkArr;
        private List<int> newStartPos;
        private List<int> newFinalPos;
        private int totalAudioSize;
        private int fullFileSize;

        /// <summary>
        /// Создает загрузчик аудиодорожки для указанного видео.
        /// </summary>
        /// <param name="vLinkInfo">Информация о ссылке на видео.</param>
        /// <param name="trackID">Идентификатор аудиодорожки.</param>
        public TrackDownloader(QualityInfo vLinkInfo, uint trackID)
        {
            // Only the URL is taken from the quality info.
            videoUrl = vLinkInfo.m_url;
            this.trackID = trackID;
        }

        /// <summary>
        /// Расчитываются все необходимые позиции в аудиопотоке.
        /// </summary>
        private State.ErrorCode CalcNewPositions()
        {
            State.ErrorCode ret;
            int tempPos;
            if( !(chunkSizeArr != null && chunkSizeArr.Count > 0) )
                return State.ErrorCode.VAL_NOT_DEF;

            try
            {
                // Packs chunks end to end from 0, and each end position is exclusive. Example:
                // sizes [210, 290] give starts [0, 210] and ends [210, 500].
                newStartPos = new List<int>();
                newFinalPos = new List<int>();
                tempPos = 0;
                for (int i = 0; i < chunkSizeArr.Count; ++i)
                {
                    newStartPos.Add( tempPos );
                    newFinalPos.Add( tempPos + chunkSizeArr[i] );
                    tempPos += chunkSizeArr[i];
                }

                ret = State.ErrorCode.ALL_RIGHT;
            }
            catch
            {
                ret = State.ErrorCode.CAN_NOT_CALC_NEW_POSITIONS;
            }
            return ret;
        }
        /// <summary>
        /// Расчитывается длина аудиопотока.
        /// </summary> 
        private int CalcTotalAudioSize(ref int size)
        {
            int ret;
            // Returns 0 on success and 1 on failure, the same convention ConfigThreads uses.
            if (!(parser != null && chunkSizeArr != null && chunkSizeArr.Count > 0))
                return 1;

            try
            {
                size = 0;
                foreach (int item in chunkSizeArr)
                {
                    size += item;
                }

                ret = 0;
            }
            catch
            {
                size = 0;
                ret = 1;
            }
            return ret;
        }
        /// <summary>
        /// Конфигурируются объекты, необходимые для работы.
        /// </summary>
        private State.ErrorCode ConfigThreadModel()
        {
            State.ErrorCode ret, parsing;
            if (!(videoUrl != null && videoUrl.Length > 0))
                return State.ErrorCode.VAL_NOT_DEF;

            try
            {
                // Creates a new parser on every call, so tables from an earlier Open are not
                // reused.
                parser = new AudioTableParser(videoUrl, trackID); 
                parsing = parser.ParseAudioTable();

                if (parsing == State.ErrorCode.ALL_RIGHT)
                { 
                    // Every ConfigThreads failure is collapsed into the single code
                    // CAN_NOT_CONFIG_THREADS.
                    ret = ConfigThreads(parser) == 0 ? State.ErrorCode.ALL_RIGHT : State.ErrorCode.CAN_NOT_CONFIG_THREADS;
                }
                else  
                {
                    ret = parsing;
                }
            }
            catch
            {
                ret = State.ErrorCode.CAN_NOT_CONFIG_THREADS;
            }
            return ret;
        }
        /// <summary>
        /// Конфигурируются потоки для загрузки.
        /// </summary> 
        private int ConfigThreads(AudioTableParser parser)
        { 
            int ret;
            if (parser == null)
            {
                return 1;
            }
			
            try
            {
                chunkCount = parser.GetChunkCount();
                if (!(chunkCount > 0))
                {
                    return 1;
                }
            
                fileStartPos = new int[chunkCount];
                chunkOffsetArr = parser.GetChunkOffsetArray();
                if (!(chunkOffsetArr != null && chunkOffsetArr.Count > 0))
                {
                    return 1;
                }
				
                // Must run before CalcChunkSizeArray, which sums sample sizes over the per-chunk
                // counts built here.
                samplesToChunkArr = parser.GetSampleCountInOneChunkArray();
                if (!(samplesToChunkArr != null && samplesToChunkArr.Count > 0))
                {
                    return 1;
                }
            
                chunkSizeArr = parser.CalcChunkSizeArray();
                if( !(chunkSizeArr != null && chunkSizeArr.Count > 0) )
                {
                    return 1;
                }
            
                sampleSizesArr = parser.GetSampleSizeArray();
                if(!(sampleSizesArr != null && sampleSizesArr.Count > 0) )
                {
                    return 1;
                }
            
                if(CalcTotalAudioSize( ref totalAudioSize ) != 0)
                {
                    return 1;
                }
            
                // The per-chunk counts outgrow the stco list when an stsc run starts past the last
                // chunk, so sizes and offsets must match one to one before positions are built.
                if ( chunkOffsetArr.Count == chunkSizeArr.Count )
                {
                    sampleCount = parser.GetSampleCount();
                    if (sampleCount <= 0)
                    {
                        return 1;
                    }
                    
                    ret = (CalcNewPositions() == State.ErrorCode.ALL_RIGHT ? 0 : 1);
                }
                else
                {
                    return 1;
                }
            }
            catch
            {
                ret = 1;
            }
            return ret;
        }

        /// <summary>
        /// Функция открывает файл для загрузки.
        /// </summary>
        public bool Open()
        {
            bool ret = true;
            try
            {
                if ( ConfigThreadModel() != State.ErrorCode.ALL_RIGHT )
                        ret = false;
                
                // Runs even when configuration failed. The result is a whole number of KiB, so
                // 500,000 bytes gives 488.
                fullFileSize = (int)( totalAudioSize / 1024d );
            }
            catch
            {
                ret = false;
            }
            return ret;
        }
		
        #endregion
    }
}
