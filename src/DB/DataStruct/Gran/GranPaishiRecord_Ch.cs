/*
 * Holds one plate-recognition record with every field as text; the tests read 通行时间 as "yyyy-MM-dd
 * HH:mm:ss" and 车牌颜色 as a code such as "0".
 */
namespace Dradanor.DB.DataStruct.Gran
{
    /// <summary>
    /// 门架牌识记录
    /// </summary>
    public class GranPaishiRecord_Ch
    {
        public string 图片ID { get; set; }
        public string 门架编号 { get; set; }
        public string 通行时间 { get; set; }
        public string 摄像机编号 { get; set; }
        public string 车牌 { get; set; }
        public string 车牌颜色 { get; set; }
    }
}
