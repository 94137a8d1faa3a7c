/*
 * Mutable value type that only carries filter settings between callers; a default instance has
 * every field zero and isFOK false.
 */
namespace Other
{
    /// <summary>
    /// 巴特沃斯滤波参数：截止频率、采样率、阶数、抽头数（阶数+1）、类型（1低通 2高通 3带通 4带阻）、参数是否有效
    /// </summary>
    public struct ButterFilterStruct
    {
        public double fc;
        public double dataSampleRate;
        public int N;
        public int length;
        public int filterType;
        public bool isFOK;
    }
}
