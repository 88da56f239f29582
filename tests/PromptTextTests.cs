/*
 * Constructs two prompt view models with no arguments and checks that their message and button
 * properties already hold fixed English texts.
 */
using MovieMaker.ExportModule.ViewModels;
using Xunit;

namespace MovieMaker.ExportModule.Tests
{
    public class PromptTextTests
    {
        [Fact]
        public void SuccessPromptAndMissingMediaWindowHoldTheirEnglishTexts()
        {
            // Nothing is set between construction and the asserts.
            var successPrompt = new Export_promptFormVM();
            var missingMedia = new ExportingErrorWindowVM();

            Assert.Equal("Your movie has been exported successfully.", successPrompt.SuccessMessage);
            Assert.Equal("Find target file", successPrompt.FindTarget);
            Assert.Equal("Close", successPrompt.Close);
            Assert.Equal("Try again", missingMedia.TryAgain);
            Assert.Equal("Cancel", missingMedia.Cancel);
        }
    }
}
