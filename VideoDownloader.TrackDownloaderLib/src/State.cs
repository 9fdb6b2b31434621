namespace VideoDownloader.TrackDownloaderLib
{
    /// <summary>
    /// Класс инкапсулирует в себе все возможные состояния в работе класса/программы.
    /// </summary>
    public class State
    {
        /// <summary>
        /// Возможные состояния в работе класса/программы.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>Все в порядке, ошибок нет.</summary>
            ALL_RIGHT,
            /// <summary>Значение (переменной) не определено.</summary>
            VAL_NOT_DEF,
            /// <summary>Невозможно получить последовательность байт с сервера.</summary>
            CAN_NOT_GET_BYTES_FROM_SERVER,
            /// <summary>Невозможно получить последовательность байт с диска.</summary>
            CAN_NOT_GET_BYTES_FROM_DISK,
            /// <summary>Невозможно получить длину файла с сервера.</summary>
            CAN_NOT_GET_FILE_LENGTH_FROM_SERVER,
            /// <summary>Невозможно получить длину файла с диска.</summary>
            CAN_NOT_GET_FILE_LENGTH_FROM_DISK,
            /// <summary>В процессе определения длины файла произошла фатальная ошибка
            /// (что-то пошло катастрофически не так).</summary>
            LENGTH_FINDING_FATAL_ERROR,
            /// <summary>Длина файла слишком мала.</summary>
            SMALL_FILE_LENGTH_ERROR,
            /// <summary>Невозможно распарсить метаданные видеопотока.</summary>
            CAN_NOT_PARSE_META_DATA,
            /// <summary>В процессе парсинга метаданных файла произошла фатальная ошибка
            /// (что-то пошло катастрофически не так).</summary>
            PARSING_META_DATA_FATAL_ERROR,
            /// <summary>Невозможно сконфигурировать структуру данных для потоков ввода.</summary>
            CAN_NOT_CONFIG_THREADS,
            /// <summary>Невозможно посчитать новые позиции.</summary>
            CAN_NOT_CALC_NEW_POSITIONS
        }
    }
}
