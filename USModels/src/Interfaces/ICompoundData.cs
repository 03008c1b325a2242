/*
 * Declares one call that merges left, middle and right buffers into a byte array using index
 * tables.
 */
namespace USModels.Interfaces
{
    public interface ICompoundData
    {
        byte[] CompoundData(byte[] pLeftData, byte[] pMidData, byte[] pRightData, byte[] m_pCompoundData, COMPOUND_INDEX[] m_pCmpIndexLeft, COMPOUND_INDEX[] m_pCmpIndexRight, int m_nLine, int m_nSample, int COMPOUND_SMOOTH_SIZE);
    }
}
