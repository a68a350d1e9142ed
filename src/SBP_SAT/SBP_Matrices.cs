/*
 * Builds finite-difference operators with MathNet sparse matrices on m equally spaced points with
 * spacing h. It returns a first-derivative matrix, a second-derivative matrix, a matrix holding
 * only end-point derivative rows, and the inverse of a diagonal weight matrix divided by h. Each
 * derivative operator starts from a seven-point interior stencil on every row. Fixed boundary
 * blocks are then written over its first six rows and mirrored into its last six. m must be at
 * least 9, because those blocks are nine columns wide.
 */
using System;

namespace SBP_SAT
{
    public static class SBP_Matrices
    {
        /// <summary>
        /// The tuple holds, in order: first derivative, second derivative, end-row derivative
        /// matrix, and the scaled inverse weights.
        /// </summary>
        public static Tuple<MathNet.Numerics.LinearAlgebra.Double.SparseMatrix, MathNet.Numerics.LinearAlgebra.Double.SparseMatrix, MathNet.Numerics.LinearAlgebra.Double.SparseMatrix, MathNet.Numerics.LinearAlgebra.Double.SparseMatrix> Diag6(int m, double h)
        {

            // Boundary weights; the same six values are mirrored at the far end.
            double[] P = { 0.3159490740740741, 1.3903935185185186, 0.6275462962962963, 1.2405092592592593, 0.9116898148148148, 1.0139120370370371 };
            var H = new MathNet.Numerics.LinearAlgebra.Double.SparseMatrix(m, m);
            var m_1 = m - 1;
            //Generate the H-matrix
            for (int e = 0; e < m; e++)
            {
                // When m < 12 the two ends overlap, and this first branch wins.
                if (e < P.Length)
                {
                    H[e, e] = P[e];
                }
                else if (e > m - P.Length - 1)
                {
                    // Mirror: e = m-1 gets P[0], and e = m-6 gets P[5].
                    H[e, e] = P[m - 1 - e];
                }
                else
                {
                    // Interior points have weight 1.
                    H[e, e] = 1;
                }
            }

            //Inverse of H-matrix
            var H_1 = H.Inverse();
            // Copies only the nonzero entries, divided by h; for the diagonal H each entry becomes
            // 1/(h·H[e,e]).
            var H_11 = new MathNet.Numerics.LinearAlgebra.Double.SparseMatrix(m, m);
            for (int i = 0; i < m; i++)
            {
                for (int ii = 0; ii < m; ii++)
                {
                    if (H_1[i, ii] != 0)
                    {
                        H_11[i, ii] = H_1[i, ii] / h;
                    }
                }
            }


            var D1 = new double[] { -5.0 / 300.0, 3.0 / 20.0, -3.0 / 4.0, 0, 
                                     3.0 / 4.0, -3.0 / 20.0, 5.0 / 300.0 };

            // ceil(7/2) - 1 = 3 is the stencil centre, so row i covers columns i-3 to i+3.
            int middle = (int)Math.Ceiling((double)D1.Length / 2) - 1;

            var D1_helping2 = new MathNet.Numerics.LinearAlgebra.Double.SparseMatrix(m, m);
            for (int i = 0; i < m; i++)
            {
                for (int ii = 0; ii < D1.Length; ii++)
                {
                    var j = i - middle + ii;
                    // Columns outside 0..m-1 are dropped, and the boundary block below overwrites
                    // those rows anyway.
                    if (j > -1 && j <= m - 1)
                    {
                        D1_helping2[i, j] = D1[ii] / h;
                    }
                }
            }



            // Every boundary entry in M is linear in alpha.
            var alpha = 0.6607310956790123;

            double[,] M = new double[,] {
                { -1.5825335189391163, 3.1650670378782326 * alpha - 0.18619190661098492,
                    -12.66026815151293 * alpha + 8.73676948250177,
                    18.990402227269396 * alpha - 13.767821818448239,
                    -12.66026815151293 * alpha + 8.982770410530685,
                    3.1650670378782326 * alpha - 2.182992649034117,
                    0.0, 0.0, 0.0 },

                { -0.719220844085574 * alpha + 0.0423097200255279, 0.0, 7.192208440855739 * alpha - 4.756430533588612,
                    -14.384416881711479 * alpha + 10.346194400510559, 10.788312661283609 * alpha - 7.634645800382918,
                    -2.876883376342296 * alpha + 2.002572213435445, 0.0, 0.0, 0.0 },

                { 6.374031722611583 * alpha - 4.398678224517398, -15.935079306528957 * alpha + 10.538362227960162, 0.0, 31.870158613057914 * alpha - 21.743391122586992,
                    -31.870158613057914 * alpha + 22.326724455920324, 9.561047583917373 * alpha - 6.723017336776097, 0.0, 0.0, 0.0
                    },

                { -4.836723269266654 * alpha + 3.5065683896249302, 16.122410897555515 * alpha - 11.596271070473348,
                    -16.122410897555515 * alpha + 10.999502394725384, 0.0, 8.061205448777757 * alpha - 5.132829507992785,
                    -3.224482179511103 * alpha + 2.209594451701188, 0.013435342414629596, 0.0, 0.0 },

                { 4.387457153738733 * alpha - 3.1130083365071304, -16.45296432652025 * alpha + 11.643392154373492,
                    21.937285768693666 * alpha - 15.368223943125555, -10.968642884346833 * alpha + 6.984088697050485,
                    0.0, 1.0968642884346833 * alpha, -0.1645296432652025, 0.01828107147391139, 0.0
                    },

                { -0.9862788520810027 * alpha + 0.6802508314117638, 3.945115408324011 * alpha - 2.7461587634985505, -5.917673112486017 * alpha + 4.161115043035547,
                    3.945115408324011 * alpha - 2.703412403065379, -0.9862788520810027 * alpha,
                            0.0, 0.7397091390607521,
                            -0.1479418278121504, 0.016437980868016712
                    } };

            // h² scales the second-derivative operator.
            double q = h * h;

            for (int i = 0; i < M.GetLength(0); i++)
            {
                for (int ii = 0; ii < M.GetLength(1); ii++)
                {
                    // Writes all nine columns of rows 0–5, zeros included, so the interior stencil
                    // in those rows is fully replaced; row 5's stencil reaches column 8, the
                    // block's last column.
                    D1_helping2[i, ii] = M[i, ii] / h;
                    // The far end takes the block flipped in both indices with the opposite sign.
                    // With m < 12 these rows overlap the top ones, and whichever write comes later
                    // wins.
                    D1_helping2[m_1 - i, m_1 - ii] = -M[i, ii] / h;
                }
            }

            //order 6


            var D2_2_helping2 = new MathNet.Numerics.LinearAlgebra.Double.SparseMatrix(m, m);
            var d2 = new double[] { 1.0 / 90.0, -3.0 / 20.0, 3.0 / 2.0, -49.0 / 18.0, 3.0 / 2.0, -3.0 / 20.0, 1.0 / 90.0 };

            // Again 3, because d2 also has seven entries.
            middle = (int)Math.Ceiling((double)d2.Length / 2) - 1;



            for (int i = 0; i < m; i++)
            {
                for (int ii = 0; ii < d2.Length; ii++)
                {
                    var j = i - middle + ii;
                    if (j > -1 && j <= m - 1)
                    {
                        // Divided by h² rather than h.
                        D2_2_helping2[i, j] = d2[ii] / q;
                    }
                }
            }


            var M2 = new double[,] { { 2.7882384545876375, -8.024525606271522, 8.215717879209711, -3.3823845458763766, 0.2745256062715217, 0.128428212079029, 0, 0, 0 } ,
                { 1.0534129692832765, -2.3503981797497158, 1.8674630261660978, -1.0341296928327646, 0.6003981797497155, -0.13674630261660978, 0, 0, 0 },
                { -0.6441780400836100, 4.137556867084717, -8.108447067502766, 6.941780400836100, -2.8875568670847165, 0.5608447067502766, 0, 0, 0 },
                { 0.21335759159047085, -1.159078186228774, 3.511693723953474, -4.7231448653355725, 2.4896902407165515, -0.3414753996392362, 0.008956894943086397, 0, 0 },
                { -0.1790783293131903, 0.9156510515847827, -1.987601032542000, 3.3876475815665863, -3.7198595065803395, 1.7355824975667555, -0.1645296432652025, 0.012187380982607592, 0 },
                { 0.040020014763742076, -0.18752235489296287, 0.34712677792744456, -0.41779107021909695, 1.560601736642238, -2.68487020844273, 1.4794182781215042, -0.1479418278121504, 0.01095865391201114 } };

            for (int i = 0; i < M2.GetLength(0); i++)
            {
                for (int ii = 0; ii < M2.GetLength(1); ii++)
                {
                    D2_2_helping2[i, ii] = M2[i, ii] / q;
                    // Mirrored without a sign change, unlike the first-derivative block.
                    D2_2_helping2[m_1 - i, m_1 - ii] = M2[i, ii] / q;
                }
            }



            var D1_v3 = new MathNet.Numerics.LinearAlgebra.Double.SparseMatrix(m, m);
            double[] dp1_v3 = new double[] { 2.08333333333333330, -4.00000000000000000, 3.00000000000000000, -1.33333333333333330, 0.25000000000000000 };
            // Only rows 0 and m-1 are filled. Row m-1 takes the same coefficients in reverse
            // column order, from column m-1 down to m-5, with the same sign.
            for (int i = 0; i < dp1_v3.Length; i++)
            {
                D1_v3[0, i] = dp1_v3[i] / h;
                D1_v3[m_1, (m_1 - i)] = dp1_v3[i] / h;
            }

            return new Tuple<MathNet.Numerics.LinearAlgebra.Double.SparseMatrix, MathNet.Numerics.LinearAlgebra.Double.SparseMatrix, MathNet.Numerics.LinearAlgebra.Double.SparseMatrix, MathNet.Numerics.LinearAlgebra.Double.SparseMatrix>(D1_helping2, D2_2_helping2, D1_v3, H_11);
        }
    }
}
