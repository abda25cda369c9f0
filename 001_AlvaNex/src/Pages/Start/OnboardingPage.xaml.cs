/*
 * Steps through a fixed table of localized title and text pairs, one slide at a time, keeping the
 * shown index in a field that ShowSlide writes and OnNextClick reads. Next moves forward until the
 * last slide, after which it switches StartWindow to the launch page; Skip switches at once. The
 * layout direction follows the saved language before the first slide is shown.
 */
using System.Windows;
using System.Windows.Controls;
using AlvaNex.Class;
using AlvaNex.Windows;
using Localization = AlvaNex.Resources.Localization.Localization;

namespace AlvaNex.Pages.Start
{
    /// <summary>
    /// Interaction logic for OnboardingPage.xaml: the welcome slides, ending on the launch page.
    /// </summary>
    public partial class OnboardingPage : UserControl
    {
        /// <summary>
        /// Each row is a title at index 0 and a text at index 1, and ShowSlide reads both, so every
        /// row needs two entries; with seven rows the last index is 6.
        /// </summary>
        private static readonly string[][] slides =
        {
            new[] { Localization.onboarding_page_title_1, Localization.onboarding_page_text_1 },
            new[] { Localization.onboarding_page_title_2, Localization.onboarding_page_text_2 },
            new[] { Localization.onboarding_page_title_3, Localization.onboarding_page_text_3 },
            new[] { Localization.onboarding_page_title_4, Localization.onboarding_page_text_4 },
            new[] { Localization.onboarding_page_title_5, Localization.onboarding_page_text_5 },
            new[] { Localization.onboarding_page_title_6, Localization.onboarding_page_text_6 },
            new[] { Localization.onboarding_page_title_7, Localization.onboarding_page_text_7 },
        };

        /// <summary>
        /// Index of the slide on screen, from 0 to slides.Length - 1; only ShowSlide sets it.
        /// </summary>
        private int slide;

        public OnboardingPage()
        {
            InitializeComponent();
            FlowDirection = Settings.General.LanguageFlowDirection;
            ShowSlide(0);
        }

        /// <summary>
        /// index must lie within the table; the callers here pass 0 or slide + 1 under the bound
        /// check in OnNextClick.
        /// </summary>
        private void ShowSlide(int index)
        {
            slide = index;
            TitleTB.Text = slides[index][0];
            TextTB.Text = slides[index][1];
            // The last slide's button ends the onboarding.
            NextB.Content = (index == slides.Length - 1) ? Localization.onboarding_got_it : Localization.onboarding_next;
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            // Example: on slide 5 this shows slide 6; on slide 6 the check fails and the launch
            // page opens.
            if (slide < slides.Length - 1)
                ShowSlide(slide + 1);
            else
                StartWindow.Instance.SetPage(StartWindow.Pages.LAUNCH);
        }

        private void OnSkipClick(object sender, RoutedEventArgs e)
        {
            StartWindow.Instance.SetPage(StartWindow.Pages.LAUNCH);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Test mode captures the first slide, then moves on to the launch page.
            if (Globals.State.TestMode)
            {
                StartWindow.Instance.Screenshot("Start.Onboarding", new PdfParams { Orientation = PdfOrientation.LANDSCAPE });
                StartWindow.Instance.SetPage(StartWindow.Pages.LAUNCH);
            }
        }
    }
}
