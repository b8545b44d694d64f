/*
 * Holds one gantry transaction parsed from a log; the amounts are integers and the transaction
 * flags are booleans.
 */
namespace Dradanor.DB.DataStruct.Gran
{
    /// <summary>
    /// 门架交易流水记录
    /// </summary>
    public class GranTranRecord_Ch
    {
        public string 通行编号 { get; set; }
        public string 门架编号 { get; set; }
        public string PassId { get; set; }
        public string 通行时间 { get; set; }
        public string 通行介质 { get; set; }
        public string Mac { get; set; }
        public string 车牌 { get; set; }
        public string 车型 { get; set; }
        /// <summary>
        /// In the test sample, 应收金额 500 minus 优惠金额 25 gives 交易金额 475, while 扣款 is 0 whenever 交易结果
        /// is false.
        /// </summary>
        public int 应收金额 { get; set; }
        public int 优惠金额 { get; set; }
        public int 交易金额 { get; set; }
        public int 扣款 { get; set; }
        public string 交易特情 { get; set; }
        public bool 复合交易 { get; set; }
        public bool 标签交易 { get; set; }
        public bool 交易结果 { get; set; }
    }
}
