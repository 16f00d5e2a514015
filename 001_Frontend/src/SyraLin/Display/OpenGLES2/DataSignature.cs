/*
 * Vertex input layout: an id, the list of elements and the byte stride between vertices. Check
 * reports whether another element list matches this one position by position in name, offset and
 * format. The stride, the id and any other element fields take no part, so a list in a different
 * order or of a different length fails.
 */
namespace SyraLin.Display.OpenGLES2
{
    public class DataSignature : IDataSignature
    {
        protected DataSignatureElement[] m_Elements;
        protected int                   m_Id;
        protected int                   m_Stride;

        public DataSignature(int id, DataSignatureElement[] elements, int stride)
        {
            m_Id            = id;
            m_Elements      = elements;
            m_Stride        = stride;
        }

        public int Id
        {
            get { return m_Id; }
        }

        public int Stride
        {
            get { return m_Stride; }
        }

        public DataSignatureElement[] Elements
        {
            get { return m_Elements; }
        }

        public bool Check(DataSignatureElement[] elements)
        {
            if (m_Elements.Length != elements.Length)
                return false;
            for (int i = 0; i < m_Elements.Length; ++i)
            {
                if (m_Elements[i].Name != elements[i].Name
                    || m_Elements[i].Offset != elements[i].Offset
                    || m_Elements[i].Format != elements[i].Format)
                    return false;
            }
            return true;
        }
    }
}
