/*
 * Computes Elo rating changes. The expected score is 1 / (1 + base^((opponent - own) /
 * normalizer)), and the factor K falls linearly from one value to another between two rating
 * thresholds, held fixed outside them. ELORating returns raw doubles. RatingCalculator builds its
 * config from GameParameters, scales the result when the opponent is a bot, rounds it, and keeps
 * winners at +1 or more and losers at -1 or less.
 */
using System;
using SelroVan;

namespace SelroVan.Rating
{
    public class ELORatingConfig 
    {
        /// <summary>
        /// With the defaults, a 500-point lead gives an expected score of 1 / (1 + 10^-0.5), about
        /// 0.76.
        /// </summary>
        public int exponentBase = 10;
        public int exponentNormalizer = 1000;
        public int leftRatingThresholdForInterpolation = 1000;
        public int rightRatingThresholdForInterpolation = 3000;
        /// <summary>
        /// With these defaults, K is 30 at rating 1000 or below, 5 at 3000 or above, and 17.5 at
        /// 2000.
        /// </summary>
        public int leftRatingValueForInterpolation = 30;
        public int rightRatingValueForInterpolation = 5;
        /// <summary>
        /// Scales only the loser's delta.
        /// </summary>
        public double loseKoeff = 0.5;
    }

    public class ELORating
    {
        ELORatingConfig config;

        public ELORating(ELORatingConfig configParams)
        {
            config = configParams;
        }

        //return D = +-K * (Sa - Ea), where K - coeff of rating (interpolated from rating)
        public double calcRatingDeltaForWinner(int winnerRating, int loserRating)
        {
            // With equal ratings of 1000 and the defaults, the expected score is 0.5 and K is 30,
            // so the winner gains 15.
            double winProbability = calcWinProbability(winnerRating, loserRating);
            double resultScore = 1.0 - winProbability;
            double calculatedKoeff = calcInterpolatedKoeff(winnerRating);
            double D = resultScore * calculatedKoeff;
            return D;
        }

        public double calcRatingDeltaForLoser(int winnerRating, int loserRating)
        {
            // This is the loser's expected score against the winner, while K still comes from the
            // winner's rating. Equal ratings of 1000 give -0.5 * 30 * 0.5 = -7.5.
            double winProbability = calcWinProbability(loserRating, winnerRating);
            double resultScore = 0 - winProbability;
            double calculatedKoeff = calcInterpolatedKoeff(winnerRating);
            double D = resultScore * calculatedKoeff;
            D *= config.loseKoeff;
            return D;
        }

        //return Ra = 1 / (1 + 10^((AvgRb - AvgRa) / D)
        private double calcWinProbability(int userRating, int opponentRating)
        {
            double exponent = Math.Pow(config.exponentBase, 1.0 * (opponentRating - userRating) / config.exponentNormalizer);
            return 1.0 / (1.0 + exponent);
        }

        //interpolate rating with calc rating
        private double calcInterpolatedKoeff(int rating)
        {
            return interpolateWithClamp(rating, config.leftRatingThresholdForInterpolation, config.rightRatingThresholdForInterpolation, config.leftRatingValueForInterpolation, config.rightRatingValueForInterpolation);
        }

        private double interpolateWithClamp(double srcValue, double srcFrom, double srcTo, double dstFrom, double dstTo)
        {
            // t is 0 at or below srcFrom and 1 at or above srcTo, so the result stays between
            // dstFrom and dstTo.
            double t = srcValue <= srcFrom ? 0 : ( srcValue >= srcTo ? 1.0 : (srcValue - srcFrom) / (srcTo - srcFrom));
            return dstFrom + t * (dstTo - dstFrom);
        }
    }

    public class RatingCalculatorConfig
    {
        public ELORatingConfig eloConfig = new ELORatingConfig();
        public double userWinTheBotKoeff = 0.3;
        public double userLoseTheBotKoeff = 2;
    }

    public class RatingCalculator
    {
        /// <summary>
        /// Exposed through GetMinimalRating; the deltas here do not use it.
        /// </summary>
        const int minRating = 1000;
        RatingCalculatorConfig config;

        public RatingCalculator()
        {
            RatingCalculatorConfig cfg = new RatingCalculatorConfig();
            cfg.eloConfig.exponentBase = GameParameters.pvpRatingEloExponentBase;
            cfg.eloConfig.exponentNormalizer = GameParameters.pvpRatingEloExponentNormalizer;
            cfg.eloConfig.leftRatingThresholdForInterpolation = GameParameters.pvpRatingEloLeftRatingThresholdForInterpolation;
            cfg.eloConfig.rightRatingThresholdForInterpolation = GameParameters.pvpRatingEloRightRatingThresholdForInterpolation;
            cfg.eloConfig.leftRatingValueForInterpolation = GameParameters.pvpRatingEloLeftRatingValueForInterpolation;
            cfg.eloConfig.rightRatingValueForInterpolation = GameParameters.pvpRatingEloRightRatingValueForInterpolation;
            // The X1000 parameters are integers that hold thousandths; for example, 500 becomes
            // 0.5.
            cfg.eloConfig.loseKoeff = 0.001 * GameParameters.pvpRatingEloLoseKoeffX1000;
            cfg.userWinTheBotKoeff = 0.001 * GameParameters.pvpRatingUserWinTheBotKoeffX1000;
            cfg.userLoseTheBotKoeff = 0.001 * GameParameters.pvpRatingUserLoseTheBotKoeffX1000;
            
            config = cfg;
        }

        public RatingCalculator(RatingCalculatorConfig configParams)
        {
            config = configParams;
        }

        public static int GetMinimalRating()
        {
            return minRating;
        }

        //D = +-K * (Sa - Ea), where K - coeff of rating (interpolated from rating)
        public int calcRatingDeltaForWinner(int winnerRating, int loserRating, bool loserIsBot)
        {
            // Creates a new ELORating on each call; it holds only the config reference.
            double D = new ELORating(config.eloConfig).calcRatingDeltaForWinner(winnerRating, loserRating);
            if( loserIsBot )
            {
                D *= config.userWinTheBotKoeff;
            }
            int intD = round(D);
            // A winner always gains at least one point, even when the rounded gain is 0.
            intD = Math.Max(1, intD);
            return intD;
        }

        //D = +-K * (Sa - Ea), where K - coeff of rating (interpolated from rating)
        public int calcRatingDeltaForLoser(int winnerRating, int loserRating, bool winnerIsBot)
        {
            double D = new ELORating(config.eloConfig).calcRatingDeltaForLoser(winnerRating, loserRating);
            
            if( winnerIsBot )
            {
                D *= config.userLoseTheBotKoeff;
            }

            
            int intD = round(D);
            // A loser always drops at least one point; for example, -7.5 rounds to -8, which
            // passes through unchanged.
            intD = Math.Min(-1, intD);
            return intD;
        }

        private int round(double val)
        {
            // Math.Round without a mode rounds halves to the nearest even number, so 2.5 gives 2
            // and -7.5 gives -8.
            return (int)Math.Round(val, 0);
        }
    }
}
