/*
 * Checks the names given to an initial copy-number reference batch and model: the batch takes the
 * array type name and today's date, the model its display name, the date and a four-digit time.
 */
using System;
using AGATHA_AnalysisSetup.Infrastructure;
using AGATHA_Services;
using Xunit;

namespace AGATHA.Tests.AnalysisSetupTests
{
    public class NameGeneratorTests
    {
        [Fact]
        public void Initial_cn_reference_batch_and_model_are_named_after_the_array_type_and_date()
        {
            var arrayType = new ArrayType { ArrayTypeName = "Chip", DisplayName = "Chip Array" };
            var now = DateTime.Now;

            Assert.Equal($"Chip.CNref_initial.{now:yyyyMMdd}", new InitialCopynumberCreationBatchNameGenerator().Generate(arrayType));
            var model = new InitialCopynumberCreationModelNameGenerator().Generate(arrayType);
            Assert.Matches(@"^Chip Array\.\d{8}_\d{4}\.initial\.cn_models$", model);
            // Only the date part is compared with now, as the time may have moved on.
            Assert.StartsWith($"Chip Array.{now:yyyyMMdd}", model);
        }
    }
}
