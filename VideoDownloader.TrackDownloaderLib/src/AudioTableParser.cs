/*
 * Reads the first 524,288 bytes of an MP4 file, from an HTTP address or a local path, and extracts
 * the sample tables of one audio track: chunk offsets, sample-to-chunk runs and per-sample sizes.
 * ParseAudioTable gets the file length, refuses files shorter than that window, fetches the bytes
 * through Misc and hands them to Parse. Parse scans for the track's header, then its sound
 * handler, then the stsc, stsz and stco tables, and stores them in the instance's fields. Callers
 * must run ParseAudioTable first, then GetSampleCountInOneChunkArray to expand the runs into one
 * count per chunk, and only then CalcChunkSizeArray, which sums sample sizes chunk by chunk.
 * Failures are reported as State.ErrorCode values or null lists, with exceptions caught inside
 * each method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.TrackDownloaderLib
{
    /// <summary>
    /// Класс, инкапсулирующий в себе все операции по парсингу аудиоблоков.
    /// </summary>
    public class AudioTableParser
    {
        /// <summary>
        /// Тип ресурса, из которого производится загрузка.
        /// </summary>
        public enum UriType
        {
            /// <summary>
            /// Chosen by the constructor for a null or empty address; GetFileLength and
            /// ParseAudioTable then return VAL_NOT_DEF without touching any source.
            /// </summary>
            NOT_DEF,
            HTTP_FILE,
            /// <summary>
            /// Any other non-empty string is treated as a disk path, read with FileInfo and
            /// Misc.GetByteSequenceFromFile.
            /// </summary>
            LOCAL_FILE
        }
        /// <summary>
        /// Длина буфера для считывания метеданных. В данный момент = 8х64 Кбайт.
        /// </summary>
        private const int META_BUFFER_LENGTH = 1048576 / 2;
        /// <summary>
        /// Compared with the 32-bit big-endian track ID decoded after each "tkhd" tag; only the
        /// tables that follow a matching header are collected.
        /// </summary>
        private readonly uint _trackID;
        private readonly string _uri;
        private readonly UriType _type;
        /// <summary>
        /// _chunkCount and _sampleCount are set only when ParseAudioTable succeeds; a failed parse
        /// leaves the previous values in place.
        /// </summary>
        private int _chunkCount;
        private int _sampleCount;
        /// <summary>
        /// One entry per stco record, holding the chunk's file offset read as a signed 32-bit
        /// value, so an offset of 2^31 or more comes out negative.
        /// </summary>
        private readonly List<int> _chunkOffset;
        /// <summary>
        /// Raw stsc runs: the key is the 1-based first chunk of a run, the value its samples per
        /// chunk. Hashtable.Add throws on a repeated first chunk, which Parse turns into
        /// PARSING_META_DATA_FATAL_ERROR.
        /// </summary>
        private Hashtable sampleCountInOneChunk;
        /// <summary>
        /// Expanded runs, one sample count per chunk; filled only by GetSampleCountInOneChunkArray
        /// and read by CalcChunkSizeArray.
        /// </summary>
        private List<int> sampleCountInOneChunkList;
        /// <summary>
        /// Per-sample byte sizes from stsz, in sample order; CalcChunkSizeArray consumes them in
        /// runs given by the per-chunk counts.
        /// </summary>
        private List<int> sampleSize;
        /// <summary>
        /// Source length in bytes; GetFileLength writes it directly, including on its failure
        /// paths.
        /// </summary>
        private long fileSize;
       
        
        /// <summary>
        /// Код ошибки, полученный при определении длины файла.
        /// </summary>
        private State.ErrorCode generalError;
        /// <summary>
        /// Параметры, определяющие, был ли обработан атом stsc.
        /// </summary>
        private bool isStscProcessed;
        /// <summary>
        /// Параметры, определяющие, был ли обработан атом stsz.
        /// </summary>
        private bool isStszProcessed;
        /// <summary>
        /// Параметры, определяющие, был ли обработан атом stco.
        /// </summary>
        private bool isStcoProcessed;

        /// <summary>
        /// Создает парсер аудиоблоков для указанного ресурса.
        /// </summary>
        /// <param name="uri">Адрес ресурса (http или локальный файл).</param>
        /// <param name="trackID">Идентификатор аудиодорожки.</param>
        public AudioTableParser(string uri, uint trackID)
        {
            _uri = uri;
            _trackID = trackID;
            // A null or empty address leaves the parser permanently in NOT_DEF, since _type is
            // readonly.
            if (!(uri != null && uri.Length > 0))
            {
                _type = UriType.NOT_DEF;
            }
            else if (uri.StartsWith("http://") || uri.StartsWith("https://") || uri.StartsWith("www."))
            {
                _type = UriType.HTTP_FILE;
            }
            else
            {
                _type = UriType.LOCAL_FILE;
            }
            // The collections are created once here and later cleared, never replaced, so
            // references returned by the getters stay the same objects across parses.
            _chunkOffset = new List<int>();
            sampleCountInOneChunk = new Hashtable();
            sampleCountInOneChunkList = new List<int>();
            sampleSize = new List<int>();
        }
    
        /// <summary>
        /// Расчитывается длина кусков аудиопотока.
        /// </summary>        
        public List<int> CalcChunkSizeArray(){
                List<int> ret, chunkSizeArr;
				int sampleOffset, chunkCount, sum;
        		
				// Before GetSampleCountInOneChunkArray has run, this list is empty and the method
				// returns null.
				if (!(sampleCountInOneChunkList != null && sampleCountInOneChunkList.Count > 0))
    			{
        			return null;
				}
	
		
				try
				{
					chunkSizeArr = new List<int>();
	
					// sampleOffset is the index in sampleSize of the current chunk's first sample;
					// it moves forward by each chunk's sample count.
					sampleOffset =  sum = 0;
					chunkCount = sampleCountInOneChunkList.Count;
	
					// Example: per-chunk counts [2, 3] with sample sizes [100, 110, 90, 95, 105]
					// give chunk sizes [210, 290].
					for (int i = 0; i < chunkCount; ++i)
					{
						sum = 0;
						for (int j = 0; j < sampleCountInOneChunkList[i]; ++j)
						{
							// If the counts add up to more samples than stsz supplied, this index
							// runs past the list, the exception is caught and null is returned.
							sum += sampleSize[sampleOffset+j];
						}
						chunkSizeArr.Add(sum);
                    
						sampleOffset += sampleCountInOneChunkList[i];
					}
					ret = chunkSizeArr;
				}
				catch{
					ret = null;
				}	
				return ret;
        } 
            
        /// <summary>
        /// Выдает количество кусков в аудиопотоке.
        /// </summary>        
        public int GetChunkCount(){
            // Stays 0 until ParseAudioTable has succeeded at least once.
            return _chunkCount;
        }
		/// <summary>
        /// Выдает список смещений кусков в аудиопотоке.
        /// </summary>         
        public List<int> GetChunkOffsetArray(){
        	// Returns the list object itself, which the next ParseAudioTable clears and refills.
        	return _chunkOffset;
        }
        /// <summary>
        /// Функция получает длину исходного видеофайла.
        /// </summary>
        /// <param name="fileLength">Переменная, хранящая рассчитанную длину (в байтах).</param>
		public State.ErrorCode GetFileLength(ref long fileLength){
        	State.ErrorCode ret;
        	
			if (! (_uri != null && _uri.Length > 0 && _type != UriType.NOT_DEF) )
        	{
				return State.ErrorCode.VAL_NOT_DEF;
        	}
        	
			try
        	{
				switch( _type )
				{
					case UriType.HTTP_FILE : 
					{
						// Misc writes the length into the fileSize field; a false result and a
						// length of zero or less both count as failure.
						if (! (Misc.GetFileLengthFromHttp(_uri, ref fileSize) && fileSize > 0) )
						{
							ret = State.ErrorCode.CAN_NOT_GET_FILE_LENGTH_FROM_SERVER;
							return ret;
						}	
						break;
					}
	            	case UriType.LOCAL_FILE :
	            	{
	                	// FileInfo.Length throws for a missing file, so the catch below reports
	                	// LENGTH_FINDING_FATAL_ERROR instead of CAN_NOT_GET_FILE_LENGTH_FROM_DISK.
	                	fileSize = (new System.IO.FileInfo( _uri )).Length;
	                	if (!(fileSize > 0))
	                	{
	                		ret = State.ErrorCode.CAN_NOT_GET_FILE_LENGTH_FROM_DISK;
							return ret;
	                	}	              
	    	            break;
	            	}
	            	default :
	            	{
	                	fileSize = 0;
	                	ret = State.ErrorCode.VAL_NOT_DEF;
	                	return ret;
	            	}
            	}
	            
				// The ref parameter is written only on success, while the field changes on every
				// path. ParseAudioTable passes the field itself, so there both names refer to one
				// variable.
				fileLength = fileSize;
	            ret = State.ErrorCode.ALL_RIGHT;
        	}
        	catch
        	{
				ret = State.ErrorCode.LENGTH_FINDING_FATAL_ERROR;
        	}
        	return ret;
        }
        /// <summary>
        /// Выдает количество семплов в аудиопотоке.
        /// </summary>
        public int GetSampleCount(){
                // Equals the number of stsz entries actually read, set by ParseAudioTable.
                return _sampleCount;
        }
        /// <summary>
        /// Выдает список количества сэмплов в каждом куске аудиопотока.
        /// </summary>
        public List<int> GetSampleCountInOneChunkArray(){
				List<int> ret;
				int chunkCount, smallestFirstChunk, sortedIndex, chunkIndex;
				int[] sortedFirstChunks;
				List<int> firstChunks;
				
        		// The chunk count comes from stco and the runs from stsc, so both must have been
        		// filled by a successful ParseAudioTable.
        		if (!(_chunkOffset != null && _chunkOffset.Count > 0 &&
                	  sampleCountInOneChunk != null && sampleCountInOneChunk.Count > 0))
        		{
        			return null;
        		}
        			
        		try
        		{
        			chunkCount = _chunkOffset.Count;
        			// Cleared first so repeated calls rebuild the list instead of appending. The
        			// returned list is this field, so callers holding it from an earlier call see
        			// the rebuilt contents.
        			sampleCountInOneChunkList.Clear();
        			sortedFirstChunks = new int[sampleCountInOneChunk.Count];
        			firstChunks = new List<int>();
        			// Hashtable keys come out in no defined order, hence the sort below.
        			foreach( int key in sampleCountInOneChunk.Keys )
        			{
        				firstChunks.Add(key);
					}
				
					sortedIndex = 0;
					// Selection sort: each pass moves the smallest remaining first chunk into
					// sortedFirstChunks until one key is left. Keys are distinct, so Remove drops
					// exactly that one.
					while (firstChunks.Count > 1)
					{
						smallestFirstChunk = firstChunks[0];
						for (int i = 0; i < firstChunks.Count; ++i)
						{
							if ( firstChunks[i] < smallestFirstChunk )
        					{
								smallestFirstChunk = firstChunks[i];
							}
						}
						sortedFirstChunks[sortedIndex] = smallestFirstChunk;
						firstChunks.Remove(smallestFirstChunk);
						++sortedIndex;
					}
					
					// The last remaining key is the largest and closes the array; with a single
					// stsc run the loop above never runs and it lands at index 0.
					sortedFirstChunks[sortedIndex] = firstChunks[0];

					chunkIndex = 0;
					// First-chunk numbers are 1-based, so run j covers 0-based chunk indices up to
					// sortedFirstChunks[j + 1] - 2. Example: runs {1:10, 3:12, 6:8} with 7 chunks
					// give [10, 10, 12, 12, 12, 8, 8].
					for (int j = 0; j < sortedFirstChunks.Length - 1; ++j)
					{
						for (; chunkIndex < sortedFirstChunks[j + 1] - 1; ++chunkIndex)
						{
							sampleCountInOneChunkList.Add( Convert.ToInt32(sampleCountInOneChunk[sortedFirstChunks[j]]) );
						}                    
					}
					
					// The last run fills the remaining chunks up to the stco count. If an earlier
					// run already went past that count, nothing is added here and the list ends up
					// longer than the offset list.
					for (; chunkIndex < chunkCount; ++chunkIndex)
					{
						sampleCountInOneChunkList.Add( Convert.ToInt32(sampleCountInOneChunk[sortedFirstChunks[sortedFirstChunks.Length-1]]) );
					}
					ret = sampleCountInOneChunkList;
				}
				catch{
					ret = null;
				}
				return ret;
        }
        /// <summary>
        /// Выдает список размеров сэмплов.
        /// </summary>
        public List<int> GetSampleSizeArray(){
                // Returns the list object itself, which the next ParseAudioTable clears.
                return sampleSize;
        }        
        /// <summary>
        /// Функция парсит блоки с байтами метаданных аудиопотока.
        /// </summary>
        /// <param name="buffer">Блок байт с метаданными аудиопотока.</param>
        private State.ErrorCode Parse(byte[] buffer)
        {
            State.ErrorCode ret;
            if( !(buffer != null && buffer.Length > 0) )
                return State.ErrorCode.VAL_NOT_DEF;

            try
            {
                // Matches tags by their ASCII bytes at any position rather than by atom
                // boundaries; each nested search starts from the previous match.
                for (int i = 0; i < buffer.Length; ++i)
                {
                    if (((char)buffer[i]).Equals('t'))
                    {
                        // A failed look-ahead stops the tkhd scan instead of reading past the end
                        // of the buffer.
                        if ( !(i+1 < buffer.Length) )
                        {
                            break;
                        }
                        if (((char)buffer[i + 1]).Equals('k'))
                        {
                            if ( !(i+2 < buffer.Length) )
                            {
                                break;
                            }
                            if (((char)buffer[i + 2]).Equals('h'))
                            {
                                if ( !(i+3 < buffer.Length) )
                                {
                                    break;
                                }
                                if (((char)buffer[i + 3]).Equals('d'))
                                {
                                    // идентификатор дорожки располагается через 16 байт от начала символов "tkhd"
                                    #region Получение trackID из символов "tkhd"
                                    byte[] idBuf = new byte[4];
                                    // A "tkhd" match within the last 19 bytes makes these reads
                                    // throw, and the parse ends as PARSING_META_DATA_FATAL_ERROR.
                                    idBuf[0] = buffer[i + 16];
                                    idBuf[1] = buffer[i + 17];
                                    idBuf[2] = buffer[i + 18];
                                    idBuf[3] = buffer[i + 19];
                                    // MP4 fields are big-endian; reversing the bytes before
                                    // BitConverter yields the right value on a little-endian host.
                                    System.Array.Reverse( idBuf );
                                    #endregion
                                    // The int result and the uint field both widen to long, so a
                                    // negative decoded value never matches.
                                    if( BitConverter.ToInt32(idBuf, 0) == _trackID )
                                    {
                                        #region Определение, является ли это правильными символами "hdlr" с индентификатором "soun"
                                        // Starting at the tkhd match, takes the first following
                                        // "hdlr" whose handler type is "soun"; handlers of any
                                        // other type are passed over and the search goes on.
                                        for (int j = i; j < buffer.Length ;++j)
                                        {
                                            if(((char)buffer[j]).Equals('h'))
                                            {
                                                if ( !(j+1 < buffer.Length) )
                                                {
                                                    break;
                                                }
                                                if (((char)buffer[j + 1]).Equals('d'))
                                                {
                                                    if ( !(j+2 < buffer.Length) )
                                                    {
                                                        break;
                                                    }
                                                    if (((char)buffer[j + 2]).Equals('l'))
                                                    {
                                                        if ( !(j+3 < buffer.Length) )
                                                        {
                                                            break;
                                                        }
                                                        if (((char)buffer[j + 3]).Equals('r'))
                                                        {
                                                            #region Получение символьного обозначения (4 байта) хэндлера по адресу "hdlr+12"
                                                            // The handler type follows the hdlr version/flags
                                                            // and a 4-byte predefined field, so j + 15 must fall
                                                            // inside the buffer.
                                                            if ( !(j+15 < buffer.Length) )
                                                            {
                                                                break;
                                                            }
                                                            if (((((char)buffer[j + 12]).Equals('s')) && 
                                                                 (((char)buffer[j + 13]).Equals('o')) && 
                                                                 (((char)buffer[j + 14]).Equals('u')) && 
                                                                 (((char)buffer[j + 15]).Equals('n'))))
                                                            {
                                                                #endregion
                                                                #region Определение, являются ли это правильными символами "stsc" и "stsz" и "stco"
                                                                // Looks for "stsc", "stsz" and "stco" in any order
                                                                // after the handler. A failed look-ahead leaves only
                                                                // this loop, after which the hdlr and tkhd scans
                                                                // resume.
                                                                for (int k = j + 16; k < buffer.Length; ++k)
                                                                {
                                                                    if (((char)buffer[k]).Equals('s'))
                                                                    {
                                                                        if ( !(k+1 < buffer.Length) )
                                                                        {
                                                                            break;
                                                                        }
                                                                        if (((char)buffer[k + 1]).Equals('t'))
                                                                        {
                                                                            if ( !(k+2 < buffer.Length) )
                                                                            {
                                                                                break;
                                                                            }
                                                                            if (((char)buffer[k + 2]).Equals('s'))
                                                                            {
                                                                                if ( !(k+3 < buffer.Length) )
                                                                                {
                                                                                    break;
                                                                                }
                                                                                if (((char)buffer[k + 3]).Equals('c'))
                                                                                {

                                                                                    #region stsc
                                                                                    // The entry count sits at stsc+8 after version and
                                                                                    // flags; entries start at stsc+12, 12 bytes each.
                                                                                    if ( !(k+11 < buffer.Length) )
                                                                                    {
                                                                                        break;
                                                                                    }
                                                                                    byte[] cnt = new byte[4]; 
                                                                                    cnt[0] = buffer[k + 8];
                                                                                    cnt[1] = buffer[k + 9];
                                                                                    cnt[2] = buffer[k + 10];
                                                                                    cnt[3] = buffer[k + 11];
                                                                                    Array.Reverse(cnt);
                                                                                    int count = BitConverter.ToInt32(cnt, 0);
                                                                                    // Entry ii has first_chunk at k+12+12*ii and
                                                                                    // samples_per_chunk at k+16+12*ii, and its third
                                                                                    // field is not read. Example: a count of 2 reads
                                                                                    // first chunks at k+12 and k+24. The loop also stops
                                                                                    // once k+24*(ii+1) reaches the buffer end.
                                                                                    for (int ii = 0; ii < count && k + 24 * (ii + 1) < buffer.Length; ++ii)
                                                                                    {
                                                                                        #region Получение значений samplesPerChunk, firstChunk
                                                                                        byte[] tmpArr = new byte[4]; 
                                                                                        tmpArr[0] = buffer[k + 12 * (ii + 1)];
                                                                                        tmpArr[1] = buffer[k + 12 * (ii + 1) + 1];
                                                                                        tmpArr[2] = buffer[k + 12 * (ii + 1) + 2];
                                                                                        tmpArr[3] = buffer[k + 12 * (ii + 1) + 3];
                                                                                        System.Array.Reverse(tmpArr);
                                                                                        int firstChunk = BitConverter.ToInt32(tmpArr, 0);
                                                                                        tmpArr = new byte[4]; 
                                                                                        tmpArr[0] = buffer[k + 16 + ii * 12];
                                                                                        tmpArr[1] = buffer[k + 16 + ii * 12 + 1];
                                                                                        tmpArr[2] = buffer[k + 16 + ii * 12 + 2];
                                                                                        tmpArr[3] = buffer[k + 16 + ii * 12 + 3];
                                                                                        System.Array.Reverse(tmpArr);
                                                                                        int samplesPerChunk = BitConverter.ToInt32(tmpArr, 0);
                                                                                        #endregion
                                                                                        // If the scans resume and meet the same table again,
                                                                                        // its keys repeat, Add throws, and the parse ends as
                                                                                        // PARSING_META_DATA_FATAL_ERROR.
                                                                                        sampleCountInOneChunk.Add(firstChunk, samplesPerChunk);
                                                                                    }
                                                                                    #endregion
                                                                                    isStscProcessed = true;
                                                                                    // Returns as soon as all three tables have been
                                                                                    // read, whatever order they appeared in.
                                                                                    if (isStcoProcessed && isStscProcessed && isStszProcessed)
                                                                                    {
                                                                                        ret = State.ErrorCode.ALL_RIGHT;
                                                                                        return ret;
                                                                                    }
                                                                                }
                                                                                else if (((char)buffer[k + 3]).Equals('z'))
                                                                                {
                                                                                    #region stsz
                                                                                    if ( !(k+11 < buffer.Length) )
                                                                                    {
                                                                                        break;
                                                                                    }
                                                                                    byte[] bufTemp = new byte[4]; bufTemp[0] = buffer[k + 8]; bufTemp[1] = buffer[k + 9]; bufTemp[2] = buffer[k + 10]; bufTemp[3] = buffer[k + 11]; Array.Reverse(bufTemp);
                                                                                    // The field at stsz+8 is a common sample size; a
                                                                                    // non-zero value means no per-sample table follows,
                                                                                    // and that layout is rejected with
                                                                                    // CAN_NOT_PARSE_META_DATA.
                                                                                    if (BitConverter.ToInt32(bufTemp, 0) != 0)
                                                                                    {
                                                                                        ret = State.ErrorCode.CAN_NOT_PARSE_META_DATA;
                                                                                        return ret;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // The sample count is at stsz+12, followed by one
                                                                                        // 4-byte size per sample from stsz+16.
                                                                                        bufTemp = new byte[4]; bufTemp[0] = buffer[k + 12]; bufTemp[1] = buffer[k + 13]; bufTemp[2] = buffer[k + 14]; bufTemp[3] = buffer[k + 15]; Array.Reverse(bufTemp);
                                                                                        var sampleCount = BitConverter.ToInt32(bufTemp, 0);
                                                                                        for (var ii = 0; ii < sampleCount; ++ii)
                                                                                        {
                                                                                            // Stops at the buffer end, so a table running past
                                                                                            // the read window is cut short and the stsz flag is
                                                                                            // still set.
                                                                                            if ( !(k + 20 + ii*4 < buffer.Length) )
                                                                                            {
                                                                                                break;
                                                                                            }
                                                                                            bufTemp = new byte[ 4 ]; bufTemp[0] = buffer[k + 16 + ii * 4]; bufTemp[1] = buffer[k + 16 + ii * 4 + 1]; bufTemp[2] = buffer[k + 16 + ii * 4 + 2]; bufTemp[3] = buffer[k + 16 + ii * 4 + 3]; Array.Reverse(bufTemp);
                                                                                            var sampleSizeEntry = BitConverter.ToInt32(bufTemp, 0);
                                                                                            sampleSize.Add(sampleSizeEntry);
                                                                                        }
                                                                                        isStszProcessed = true;
                                                                                        if (isStcoProcessed && isStscProcessed && isStszProcessed)
                                                                                        {
                                                                                            ret = State.ErrorCode.ALL_RIGHT;
                                                                                            return ret;
                                                                                        }
                                                                                    }
                                                                                    #endregion
                                                                                }
                                                                            }
                                                                            else if (((char)buffer[k + 2]).Equals('c'))
                                                                            {
                                                                                if ( !(k+3 < buffer.Length) )
                                                                                {
                                                                                    break;
                                                                                }
                                                                                if (((char)buffer[k + 3]).Equals('o'))
                                                                                {
                                                                                    #region stco
                                                                                    if ( !(k+11 < buffer.Length) )
                                                                                    {
                                                                                        break;
                                                                                    }
                                                                                    byte[] bufTemp = new byte[ 4 ]; bufTemp[0] = buffer[k + 8]; bufTemp[1] = buffer[k + 9]; bufTemp[2] = buffer[k + 10]; bufTemp[3] = buffer[k + 11]; Array.Reverse(bufTemp);
                                                                                    // The entry count is at stco+8, and entry ii is at
                                                                                    // k+12+4*ii. As with stsz, offsets past the buffer
                                                                                    // are dropped but the flag is still set.
                                                                                    int maxsize = BitConverter.ToInt32(bufTemp, 0);
                                                                                    for (int ii = 0; ii < maxsize && k + 16 + ii * 4 < buffer.Length; ++ii)
                                                                                    {
                                                                                        bufTemp = new byte[4]; bufTemp[0] = buffer[k + 12 + ii * 4]; bufTemp[1] = buffer[k + 12 + ii * 4 + 1]; bufTemp[2] = buffer[k + 12 + ii * 4 + 2]; bufTemp[3] = buffer[k + 12 + ii * 4 + 3]; Array.Reverse(bufTemp);
                                                                                        int currentposition = BitConverter.ToInt32(bufTemp, 0);
                                                                                        _chunkOffset.Add(currentposition);
                                                                                    }

                                                                                    #endregion
                                                                                    isStcoProcessed = true;
                                                                                    if (isStcoProcessed && isStscProcessed && isStszProcessed)
                                                                                    {
                                                                                        ret = State.ErrorCode.ALL_RIGHT;
                                                                                        return ret;
                                                                                    }
                                                                                }
                                                                            }


                                                                        }
                                                                    }
                                                                }
                                                                #endregion
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion

                                    }
                                }
                            }
                        }
                    }
                }

                // Reaching the end without all three tables gives CAN_NOT_PARSE_META_DATA, and
                // whatever tables were read stay in the fields.
                if (isStcoProcessed && isStscProcessed && isStszProcessed)
                    ret = State.ErrorCode.ALL_RIGHT;
                else
                    ret = State.ErrorCode.CAN_NOT_PARSE_META_DATA;
            }
            catch
            {
                // Index and Hashtable exceptions raised anywhere in the scan end up here.
                ret = State.ErrorCode.PARSING_META_DATA_FATAL_ERROR;
            }
            return ret;
        }
        /// <summary>
        /// Функция считывает метеданные потокового видео .mp4.
        /// </summary>
        public State.ErrorCode ParseAudioTable()	{
				State.ErrorCode ret, getLen;
				byte[] buffer;
				
				if (!(_uri != null && _uri.Length > 0 && _type != UriType.NOT_DEF))
				{
					return State.ErrorCode.VAL_NOT_DEF;
				}
							
				try
				{
					// Resets earlier results so a second call does not append to them;
					// sampleCountInOneChunkList is rebuilt separately by
					// GetSampleCountInOneChunkArray.
					_chunkOffset.Clear(); sampleCountInOneChunk.Clear(); sampleSize.Clear();
					isStscProcessed = isStszProcessed = isStcoProcessed = false;
					// Passes the fileSize field as the ref argument, so the field holds the length
					// afterwards.
					getLen = GetFileLength( ref fileSize );
					
					generalError = getLen;
					if (getLen != State.ErrorCode.ALL_RIGHT)
					{
						ret = generalError;
					}
					else
					{
						// Files shorter than the 524,288-byte window are refused rather than read
						// in part.
						if (fileSize < META_BUFFER_LENGTH)
						{
							ret = State.ErrorCode.SMALL_FILE_LENGTH_ERROR;
							return ret;
						}
						buffer = null;
                    	if (_type.Equals(UriType.HTTP_FILE))
                    	{
							// Only bytes from offset 0 up to META_BUFFER_LENGTH are fetched, so
							// tables stored later in the file are never found.
							if (!Misc.GetByteSequenceFromHttp(_uri, 0, META_BUFFER_LENGTH, ref buffer))
							{
	                			ret = State.ErrorCode.CAN_NOT_GET_BYTES_FROM_SERVER;
								return ret;
							}                
	                    }
	                    else
	                    {
	                    	if (!_type.Equals(UriType.LOCAL_FILE))
	                    	{
	                    		ret = State.ErrorCode.VAL_NOT_DEF;
								return ret;
	                    	}
						
	                    	if (!Misc.GetByteSequenceFromFile(_uri, 0, META_BUFFER_LENGTH, ref buffer))
		                	{
		                		ret = State.ErrorCode.CAN_NOT_GET_BYTES_FROM_DISK;
								return ret;
		                	}				
						}
        		
						// Every Parse failure, including its fatal-error result, is reported as
						// CAN_NOT_PARSE_META_DATA.
						if (Parse(buffer) != State.ErrorCode.ALL_RIGHT)
						{
							ret = State.ErrorCode.CAN_NOT_PARSE_META_DATA;
						}
						else
						{
							// Parse can report success with an empty table, for example an stco
							// with zero entries, so each collection is checked again.
							if (!(_chunkOffset != null && _chunkOffset.Count > 0 &&
								sampleCountInOneChunk != null && sampleCountInOneChunk.Count > 0 &&
								sampleSize != null && sampleSize.Count > 0))
						    {
								ret = State.ErrorCode.CAN_NOT_PARSE_META_DATA;
							}
							else
							{	
								// Counts come from the entries actually read, not from the header
								// counts, so truncated tables give smaller counts.
								_sampleCount = sampleSize.Count;
								_chunkCount = _chunkOffset.Count;
                    
								ret = State.ErrorCode.ALL_RIGHT;
							}
						}
					}
				}
				catch
				{
					ret = State.ErrorCode.PARSING_META_DATA_FATAL_ERROR;
				}
				return ret;
        }

    }
}
