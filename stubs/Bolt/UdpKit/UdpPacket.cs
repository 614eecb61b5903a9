// Stand-in for UdpKit.UdpPacket (Photon Bolt networking plug-in): plain replacement, a real growable
// byte buffer with a write and a read position, so protocol tokens really write and read their fields.
using System;
using System.Text;

namespace UdpKit
{
    public class UdpPacket
    {
        byte[] _data;
        int _size;
        int _readPosition;

        public UdpPacket()
            : this(64)
        {
        }

        public UdpPacket(int capacity)
        {
            _data = new byte[Math.Max(capacity, 1)];
        }

        public UdpPacket(byte[] data)
        {
            _data = (byte[])data.Clone();
            _size = data.Length;
        }

        /// <summary>Bytes written so far.</summary>
        public int Size { get { return _size; } }

        /// <summary>Read position in bytes.</summary>
        public int Position
        {
            get { return _readPosition; }
            set { _readPosition = value; }
        }

        public byte[] ToArray()
        {
            byte[] copy = new byte[_size];
            Array.Copy(_data, copy, _size);
            return copy;
        }

        void Reserve(int count)
        {
            if (_size + count <= _data.Length)
                return;
            int capacity = _data.Length;
            while (capacity < _size + count)
                capacity *= 2;
            Array.Resize(ref _data, capacity);
        }

        void WriteBytes(byte[] bytes)
        {
            Reserve(bytes.Length);
            Array.Copy(bytes, 0, _data, _size, bytes.Length);
            _size += bytes.Length;
        }

        byte[] ReadBytes(int count)
        {
            if (_readPosition + count > _size)
                throw new InvalidOperationException("UdpPacket: read past the end of the packet (" + (_readPosition + count) + " > " + _size + " bytes)");
            byte[] bytes = new byte[count];
            Array.Copy(_data, _readPosition, bytes, 0, count);
            _readPosition += count;
            return bytes;
        }

        public void WriteBool(bool value)
        {
            // A bool takes a whole byte here, whereas UdpKit packs it into a single bit.
            WriteBytes(new byte[] { value ? (byte)1 : (byte)0 });
        }

        public bool ReadBool()
        {
            return ReadBytes(1)[0] != 0;
        }

        public void WriteInt(int value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(ReadBytes(4), 0);
        }

        public void WriteFloat(float value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(ReadBytes(4), 0);
        }

        /// <summary>A null string is written as length -1 and read back as null.</summary>
        public void WriteString(string value)
        {
            if (value == null)
            {
                WriteInt(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt(bytes.Length);
            WriteBytes(bytes);
        }

        public string ReadString()
        {
            int length = ReadInt();
            if (length < 0)
                return null;
            return Encoding.UTF8.GetString(ReadBytes(length));
        }
    }
}
