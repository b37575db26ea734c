using System;

namespace Acme.Wattle.CodeGeneration.Common
{
    /// <summary>
    /// Дополнительное значение.
    /// </summary>
    /// <typeparam name="TValue">Тип значения.</typeparam>
    public class OptionalValue<TValue>
    {
        /// <summary>
        /// Значение.
        /// </summary>
        private TValue m_value;
        /// <summary>
        /// Значение определено.
        /// </summary>
        private bool m_hasValue;

        /// <summary>
        /// Возвращает значение определено.
        /// </summary>
        public bool HasValue
        {
            // True once Value has been assigned, even if the assigned value is null or default;
            // this is what separates "set explicitly" from "left at the default".
            get { return m_hasValue; }
        }

        /// <summary>
        /// Возвращает или задает значение.
        /// </summary>
        /// <exception cref="InvalidOperationException">Значение не определено.</exception>
        public TValue Value
        {
            get
            {
                // Reading an unset value throws instead of returning default(TValue), so callers
                // must check HasValue first.
                if (!m_hasValue)
                {
                    throw new InvalidOperationException("Значение не определено.");
                }
                return m_value;
            }
            set
            {
                // Any assignment marks the value as set, including null or default; there is no
                // way to return to the unset state.
                m_hasValue = true;
                m_value = value;
            }
        }
    }
}
