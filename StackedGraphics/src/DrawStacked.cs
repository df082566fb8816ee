/*
 * Holds one DataRecord per DataRecordType value and answers lookups by type, with a lazily created
 * shared instance exposed through Singleton. Both constructors fill the list in enum order. Every
 * lookup scans the list and acts on the first record whose dataType matches. A type with no record
 * gives null, an empty array or 0, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace StackedGraphics
{
    public class DrawStacked
    {
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses thread-safe initialisation, so the factory
        /// runs once, on the first read of Singleton.
        /// </summary>
        private static readonly Lazy<DrawStacked> instance =
            new Lazy<DrawStacked>(() => { return new DrawStacked(); });

        public static DrawStacked Singleton
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Enum.GetValues returns values sorted by their underlying number, so the records sit in
        /// that order, one per enum value.
        /// </summary>
        public List<DataRecord> dataRecords { get; private set; } = new List<DataRecord>();

        public DrawStacked()
        {
            foreach (var value in Enum.GetValues(typeof(DataRecordType)))
            {
                dataRecords.Add(new DataRecord((DataRecordType)value));
            }
        }

        public DrawStacked(string filePath)
        {
            foreach (var value in Enum.GetValues(typeof(DataRecordType)))
            {
                dataRecords.Add(new DataRecord((DataRecordType)value));
            }
        }

        /// <summary>
        /// Only the first matching record receives the value, and the return stops the scan. If no
        /// record has this type, the value is discarded without an error.
        /// </summary>
        public void AddData(DataRecordType type, float value)
        {
            foreach (var data in dataRecords)
            {
                if (data.dataType == type)
                {
                    data.Add(value);
                    return;
                }
            }
        }


        public DataRecord GetRecordData(DataRecordType type)
        {
            foreach (var data in dataRecords)
            {
                if (data.dataType == type)
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Passes count and order straight to DataRecord.GetValues. An unknown type gives an empty
        /// array, not null, so callers can read Length without a check.
        /// </summary>
        public float[] GetValues(DataRecordType type, int count, int order = 0)
        {
            foreach (var data in dataRecords)
            {
                if (data.dataType == type)
                {
                    return data.GetValues(count, order);
                }
            }

            return new float[0];
        }

        /// <summary>
        /// An unmatched type returns 0, which looks the same as a real reading of 0.
        /// </summary>
        public float GetValue(DataRecordType type, int index)
        {
            foreach (var data in dataRecords)
            {
                if (data.dataType == type)
                {
                    return data.GetValue(index);
                }
            }

            return 0;
        }

        public Bitmap GetBitmap(Color backColor)
        {
            return null;
        }
    }
}
