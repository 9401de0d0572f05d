/*
 * Wraps a source enumerator and yields converted items, skipping every source item that CanConvert
 * rejects. Conversion is done on each read of Current, not once per step. Subclasses may hook into
 * moving, resetting and disposing. When the source runs out, the enumerator disposes itself, which
 * also disposes the source. TranslateEnumerator narrows this to conversions that keep the item
 * type.
 */
using System.Collections;
using System.Collections.Generic;

namespace AGATHA_ResultViews.CNPlot
{
    public abstract class ConvertEnumerator<TFrom, TTo> : IEnumerator<TTo>
    {
        private readonly IEnumerator<TFrom> _source;

        protected ConvertEnumerator(IEnumerator<TFrom> source)
        {
            _source = source;
        }

        protected abstract TTo Convert(TFrom current);

        /// <summary>
        /// Convert runs again on every read, so a subclass doing costly or stateful work should
        /// read Current only once per step.
        /// </summary>
        public TTo Current => Convert(_source.Current);
        object IEnumerator.Current => Current;

        protected virtual bool CanConvert(TFrom current) => true;

        /// <summary>
        /// OnMoveNext is called only for items that are accepted, after the source has been
        /// positioned on them.
        /// </summary>
        public bool MoveNext()
        {
            while (_source.MoveNext())
            {
                if (CanConvert(_source.Current))
                {
                    OnMoveNext();
                    return true;
                }
            }

            // Exhaustion disposes the source at once, so callers cannot Reset and reuse this
            // enumerator after it has returned false.
            Dispose();
            return false;
        }

        protected virtual void OnMoveNext()
        {
        }

        /// <summary>
        /// The subclass hook runs before the source is rewound.
        /// </summary>
        public void Reset()
        {
            OnReset();
            _source.Reset();
        }

        protected virtual void OnReset()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// OnDispose runs only after the source has been disposed, and is skipped when there is no
        /// source.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing || _source == null)
            {
                return;
            }

            _source.Dispose();
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }

    public abstract class TranslateEnumerator<T> : ConvertEnumerator<T, T>
    {
        protected TranslateEnumerator(IEnumerator<T> source) : base(source)
        {
        }

        protected override T Convert(T current) => TranslateCurrent(current);

        protected abstract T TranslateCurrent(T current);
    }
}
