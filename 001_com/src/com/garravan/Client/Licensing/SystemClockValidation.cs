using System;
using System.Threading;

namespace com.garravan.Client.Licensing
{
    /// <summary>	
    /// This class can be used to validate that the computer's clock is moving at its normal speed by checking
    /// how many ticks occur while the current thread sleeps for a specific number of milliseconds.
    /// </summary>
    /// <example> 
    /// return new SystemClockValidation().Validate();
    /// </example>
    public class SystemClockValidation : SystemValidation
    {
        /// <summary>
        /// This value is passed to Thread.Sleep, which throws on negative values other than -1.
        /// </summary>
        private int m_testDuration = 100;            // value in ms to sleep for the test
        private int m_thresholdPercent = 75;         // percent possible of the ticks for duration

        /// <summary>
        /// The duration in milliseconds that the current thread will sleep while processing the validation.
        /// </summary>
        /// <value>The default value is 100.</value>
        public int TestDuration
        {
            get { return m_testDuration; }
            set { m_testDuration = value; }
        }
        /// <summary>
        /// The test will fail if the number of ticks that occurred during the test is less than the 
        /// computed product of the test duration and the threshold percent.
        /// </summary>
        /// <value>The default value is 75.</value>
        public int ThresholdPercent
        {
            get { return m_thresholdPercent; }
            set
            {
                // Values outside 1 to 100 are silently ignored, and the previous value is kept.
                if (value >= 1 && value <= 100)
                    m_thresholdPercent = value;
            }
        }

        /// <summary>
        /// This method attempts to validate that the computer's clock is moving at its normal speed by checking
        /// how many ticks occur while the current thread sleeps for the TestDuration specified.
        /// </summary>
        /// <returns>Whether the validation was successful.</returns>
        public override bool Validate()
        {
            DateTime startTime = DateTime.UtcNow;
            // A clock that runs fast would only pass this check, because only elapsed time shorter
            // than expected fails.
            Thread.Sleep(m_testDuration);
            DateTime endTime = DateTime.UtcNow;

            TimeSpan elapsedTime = endTime.Subtract(startTime);
            // With the defaults, the threshold is 100 × 75 / 100 = 75 ms. A sleep measured at
            // under 75 ms fails with 9301.
            double thresholdValue = m_testDuration * ((double)m_thresholdPercent / 100);

            if (elapsedTime.TotalMilliseconds < thresholdValue)
            {
                m_lastError = new LicenseError(9301);
                return false;
            }

            return true;
        }
    }
}
