using System;

namespace DordaVio.Algorithms
{
    /// <summary>
    /// Helper class for fitting data to polynomial curves using the Gaussian Elimination method.
    /// </summary>
    public static class CurveFitHelper
    {
        /// <summary>
        /// Polynomial curve fitting to an arbitrary number of coefficients using the least squares approximation.
        /// </summary>
        public static double[] FitCurve(int numSamples, int numCoefficients, double[] sensorSamples, double[] referenceSamples)
        {
            //
            // allocate coefficient array
            double[] coefficients = new double[numCoefficients];

            //
            // handle no coefficients
            if (numCoefficients > 0)
            {
                //
                // allocate working stack space and initialise
                double[] work = new double[numCoefficients * (numCoefficients + 1)];
                // Each row of the matrix has numCoefficients + 1 columns: the normal-equation sums
                // plus the right-hand-side column.
                double[] final = new double[numCoefficients * (numCoefficients + 1)];
                // This holds the powers of each sample from z^0 to z^(n-1), with the reference
                // values as the last row, stored one row per power.
                double[] eqs = new double[(numCoefficients + 1) * numSamples];
                int row = numCoefficients + 1;
                int nc;
                int nr;

                //
                // setup the equations handling the generic x = a + bz + cz^2 + ... n term
                for (nc = 0; nc < numCoefficients; nc++)
                {
                    //
                    // loop over the samples, taking the exponential of the value indexed by the coefficient
                    for (nr = 0; nr < numSamples; nr++)
                        eqs[(nc * numSamples) + nr] =
                            Math.Pow(sensorSamples[nr], (double)nc);
                }

                //
                // also setup the equality row, i.e. the sample value
                for (nr = 0; nr < numSamples; nr++)
                    eqs[(numCoefficients * numSamples) + nr] = referenceSamples[nr];

                //
                // now calculate matrix and multiply matrix by its transpose
                for (nr = 0; nr < numCoefficients; nr++)
                {
                    // For each pair of rows the sample products are summed, which gives the normal
                    // equations. For example, with 2 coefficients row 0 is [N, Σz, Σx].
                    for (nc = 0; nc < row; nc++)
                    {
                        //
                        // do the multiplication of rows and columns
                        double val = 0;
                        for (int summate = 0; summate < numSamples; summate++)
                        {
                            val += eqs[(nr * numSamples) + summate] *
                                eqs[(nc * numSamples) + summate];
                        }
                        work[(nr * row) + nc] = val;
                    }
                }

                //
                // copy the partial matrix to the final product matrix
                for (nr = 0; nr < numCoefficients; nr++)
                    for (nc = 0; nc < row; nc++)
                        final[(nr * row) + nc] = work[(nr * row) + nc];

                //
                // forward elimination
                for (int row1 = 0; row1 < numCoefficients; row1++)
                {
                    //
                    // row pivoting
                    int imax = row1;
                    // Partial pivoting chooses the largest pivot in the column, which limits
                    // round-off when the pivot is small.
                    for (int elim = row1 + 1; elim < numCoefficients; elim++)
                    {
                        if (Math.Abs(final[(elim * row) + row1]) >
                            Math.Abs(final[(imax * row) + row1]))
                        {
                            imax = elim;
                        }
                    }
                    if (imax != row1)
                    {
                        for (int c = 0; c < row; c++)
                        {
                            double store = final[(row1 * row) + c];
                            final[(row1 * row) + c] = final[(imax * row) + c];
                            final[(imax * row) + c] = store;
                        }
                    }
                    //
                    // forward elimination
                    for (int row2 = row1 + 1; row2 < numCoefficients; row2++)
                    {
                        if (float.Epsilon > Math.Abs(final[(row1 * row) + row1]))
                        {
                            throw new CurveFitException("Curve Fit failed on elimination");
                        }

                        double amount = -final[(row2 * row) + row1]/
                            final[(row1 * row) + row1];
                        // The loop runs from the last column down to the pivot column, so the
                        // pivot-column entry that the multiplier reads is overwritten last.
                        for (int column = numCoefficients; column >= row1; column--)
                        {
                            final[(row2 * row) + column] +=
                                final[(row1 * row) + column] * amount;
                        }
                    }
                }
                //
                // back substitution
                for (nr = numCoefficients - 1; nr >= 0; nr--)
                {
                    double sum = 0;
                    for (nc = nr + 1; nc < numCoefficients; nc++)
                    {
                        sum += (final[(nr * row) + nc] * coefficients[nc]);
                    }

                    if (float.Epsilon > Math.Abs(final[(nr * row) + nr]))
                    {
                        throw new CurveFitException("Curve Fit failed on substitution");
                    }

                    // Back substitution solves the coefficients from the last one to the first. A
                    // zero pivot gives infinity or NaN, and NaN is rejected below.
                    coefficients[nr] = (final[(nr * row) + numCoefficients] - sum) /
                        final[(nr * row) + nr];

                    if (Double.IsNaN(coefficients[nr]))
                    {
                        throw new CurveFitException("Curve fit failed (result NaN)");
                    }
                }
            }
            else
                throw new CurveFitException("Curve fit failed (calibration order must be first-order or greater)");

            // The coefficients come back in ascending power order: index 0 is the constant term.
            return coefficients;
        }
    }

    /// <summary>
    /// The exception that is thrown when the parser detects invalid curve fit.
    /// </summary>
    public class CurveFitException : System.ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurveFitException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CurveFitException(string message) : base(message) { }
    }
}
