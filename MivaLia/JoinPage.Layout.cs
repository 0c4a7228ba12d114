/*
 * Builds the membership form page in code: a clear button and a join button sit above a bordered
 * form with name and phone entries, consent radio buttons, date labels and a signature area, and
 * their events are wired to the page's handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivaLia
{
    public partial class JoinPage : ContentPage
    {
        Button B_Clear, B_Insert;
        /// <summary>
        /// I_Hidden is created invisible, and I_Sign shares L_Sign's grid cell, drawn over it and
        /// taking taps.
        /// </summary>
        Image I_Hidden, I_Logo, I_Sign;
        Entry E_Name, E_Phone;
        ActivityIndicator activityIndicator;
        RadioButton RB_Yes, RB_No;
        Label L_Year, L_Month, L_Day, L_Name, L_Sign;

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var rootStack = new StackLayout { Margin = new Thickness(2) };

            var pageGrid = new Grid();
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            B_Clear = new Button
            {
                Text = "초기화",
                BackgroundColor = Color.Cornsilk,
                BorderColor = Color.LightGray,
                BorderWidth = 1,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(2)
            };
            B_Clear.Clicked += Clear_Clicked;
            pageGrid.Children.Add(B_Clear, 0, 0);

            B_Insert = new Button
            {
                Text = "가입",
                BackgroundColor = Color.Yellow,
                BorderColor = Color.LightGray,
                BorderWidth = 1,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(2)
            };
            B_Insert.Clicked += Insert_Clicked;
            pageGrid.Children.Add(B_Insert, 1, 0);

            I_Hidden = new Image { IsVisible = false };
            pageGrid.Children.Add(I_Hidden, 0, 2, 1, 2);

            var formFrame = new Frame { BorderColor = Color.Black };
            var formStack = new StackLayout();
            var formGrid = new Grid();

            foreach (double stars in new[]
            {
                4, 2, 3, 3, 1, 0.6, 0.6, 0.3,
                0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 0.6,
                2, 2, 2, 0.6
            })
            {
                formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(stars, GridUnitType.Star) });
            }

            I_Logo = new Image
            {
                Source = (ImageSource)new ImageResourceExtension { Source = "MivaLia.Images.bonita.png" }.ProvideValue(null),
                Aspect = Aspect.AspectFit
            };
            formGrid.Children.Add(I_Logo, 4, 9, 0, 1);

            var titleLabel = new Label
            {
                Text = "한결라운지 통합회원 가입신청서",
                FontFamily = "H2GTRE",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            formGrid.Children.Add(titleLabel, 0, 13, 1, 2);

            var nameCaption = new Label
            {
                Text = "고객명",
                FontFamily = "H2GTRE",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameCaption.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            formGrid.Children.Add(nameCaption, 2, 4, 2, 3);

            E_Name = new Entry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.RoyalBlue,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                BackgroundColor = Color.Yellow
            };
            E_Name.SetDynamicResource(Entry.FontSizeProperty, "dFontSize");
            E_Name.Unfocused += E_Name_UnFocused;
            E_Name.Focused += E_Name_Focused;
            E_Name.Completed += E_Name_Completed;
            formGrid.Children.Add(E_Name, 4, 10, 2, 3);

            var phoneCaption = new Label
            {
                Text = "휴대폰",
                FontFamily = "H2GTRE",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            phoneCaption.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            formGrid.Children.Add(phoneCaption, 2, 4, 3, 4);

            E_Phone = new Entry
            {
                Text = "010",
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.RoyalBlue,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                Keyboard = Keyboard.Telephone,
                BackgroundColor = Color.Yellow
            };
            E_Phone.SetDynamicResource(Entry.FontSizeProperty, "dFontSize");
            E_Phone.Focused += E_Phone_Focused;
            E_Phone.Unfocused += E_Phone_Unfocused;
            E_Phone.Completed += E_Phone_Completed;
            E_Phone.TextChanged += E_Phone_TextChanged;
            formGrid.Children.Add(E_Phone, 4, 10, 3, 4);

            formGrid.Children.Add(new BoxView { BackgroundColor = Color.RoyalBlue }, 0, 13, 4, 26);

            var consentTitle = new Label
            {
                Text = "개인 정보의 제공\n 및 활용   동의서",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(20, 0, 0, 0)
            };
            consentTitle.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            formGrid.Children.Add(consentTitle, 0, 3, 5, 17);

            activityIndicator = new ActivityIndicator
            {
                Color = Color.Red,
                IsRunning = false,
                Opacity = 0.5
            };
            formGrid.Children.Add(activityIndicator, 0, 13, 5, 15);

            Label CreateNoticeLabel(string text, FontAttributes attributes) =>
                new Label { Text = text, TextColor = Color.White, FontAttributes = attributes };

            formGrid.Children.Add(CreateNoticeLabel("한결라운지는 고객님의 개인정보를 중요시하며,", FontAttributes.Bold), 4, 12, 5, 6);
            formGrid.Children.Add(CreateNoticeLabel("다음과 같은 내용의 개인정보 수집 및 이용을 하고자 합니다.", FontAttributes.Bold), 4, 12, 6, 7);
            formGrid.Children.Add(CreateNoticeLabel("1. 수집하려는 개인정보의 항목", FontAttributes.None), 4, 12, 8, 9);
            formGrid.Children.Add(CreateNoticeLabel("   이름, 휴대번호", FontAttributes.None), 4, 12, 9, 10);
            formGrid.Children.Add(CreateNoticeLabel("2. 개인정보 수집·이용목적", FontAttributes.None), 4, 12, 10, 11);
            formGrid.Children.Add(CreateNoticeLabel("   온/오프라인 새로운 서비스 및 행사 정보 등의 안내, SMS발송", FontAttributes.None), 4, 12, 11, 12);
            formGrid.Children.Add(CreateNoticeLabel("3. 개인정보 이용·보유기간", FontAttributes.None), 4, 12, 12, 13);
            formGrid.Children.Add(CreateNoticeLabel("   이용기간은 ''회원가입일로부터 탈퇴시까지'' 이며", FontAttributes.None), 4, 12, 13, 14);
            formGrid.Children.Add(CreateNoticeLabel("   보유기간은 ''마지막이용일로부터 5년까지'' 입니다.", FontAttributes.None), 4, 12, 14, 15);
            formGrid.Children.Add(CreateNoticeLabel("4. 개인정보 수집,이용 동의거부", FontAttributes.None), 4, 12, 15, 16);
            formGrid.Children.Add(CreateNoticeLabel("   개인정보 수집,이용 동의를 거부할 권리가 있으며", FontAttributes.None), 4, 12, 16, 17);
            formGrid.Children.Add(CreateNoticeLabel("   동의 거부시 이벤트 참여제한 및 당첨이 취소될수 있습니다.", FontAttributes.None), 4, 12, 17, 18);

            var purposeNotice = CreateNoticeLabel("개인정보 제공자가 동의한 내용 외에 다른 목적으로 활용되지 않으며, ", FontAttributes.Italic);
            purposeNotice.HorizontalTextAlignment = TextAlignment.Center;
            purposeNotice.VerticalTextAlignment = TextAlignment.Center;
            formGrid.Children.Add(purposeNotice, 0, 13, 19, 20);

            var rightsNotice = CreateNoticeLabel("제공된 개인정보의 이용을 거부하고자 할때에는 열람, 정정, 삭제 등을 요구할 수 있습니다.", FontAttributes.Italic);
            rightsNotice.HorizontalTextAlignment = TextAlignment.Center;
            rightsNotice.VerticalTextAlignment = TextAlignment.Center;
            formGrid.Children.Add(rightsNotice, 0, 13, 20, 21);

            var consentFrame = new Frame
            {
                CornerRadius = 10,
                Padding = new Thickness(20, 0, 50, 0)
            };
            var consentStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            var consentQuestion = new Label
            {
                Text = "개인정보의 제공에 동의하십니까?",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            consentQuestion.SetDynamicResource(Label.FontSizeProperty, "dhFontSize");
            consentStack.Children.Add(consentQuestion);

            RB_Yes = new RadioButton
            {
                BackgroundColor = Color.Yellow,
                Content = "동의",
                Value = "Yes",
                Padding = new Thickness(5),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            RB_Yes.SetDynamicResource(RadioButton.FontSizeProperty, "dFontSize");
            RB_Yes.CheckedChanged += RB_CheckedChanged;
            consentStack.Children.Add(RB_Yes);

            RB_No = new RadioButton
            {
                Content = "동의안함",
                Value = "No",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            RB_No.SetDynamicResource(RadioButton.FontSizeProperty, "dFontSize");
            RB_No.CheckedChanged += RB_CheckedChanged;
            consentStack.Children.Add(RB_No);

            consentFrame.Content = consentStack;
            formGrid.Children.Add(consentFrame, 1, 12, 22, 23);

            var dateFrame = new Frame
            {
                CornerRadius = 10,
                Padding = new Thickness(20, 0, 50, 0)
            };
            var dateStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            var dateCaption = new Label
            {
                Text = "신청일",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            dateCaption.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            dateStack.Children.Add(dateCaption);

            L_Year = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_Year.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            dateStack.Children.Add(L_Year);

            var yearUnit = new Label
            {
                Text = "년",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            yearUnit.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            dateStack.Children.Add(yearUnit);

            L_Month = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_Month.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            dateStack.Children.Add(L_Month);

            var monthUnit = new Label
            {
                Text = "월",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            monthUnit.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            dateStack.Children.Add(monthUnit);

            L_Day = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_Day.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            dateStack.Children.Add(L_Day);

            var dayUnit = new Label
            {
                Text = "일",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            dayUnit.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            dateStack.Children.Add(dayUnit);

            dateFrame.Content = dateStack;
            formGrid.Children.Add(dateFrame, 1, 12, 23, 24);

            var signFrame = new Frame
            {
                CornerRadius = 10,
                Padding = new Thickness(20, 0, 10, 0)
            };
            var signStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            var signGrid = new Grid { VerticalOptions = LayoutOptions.Center };

            var applicantCaption = new Label
            {
                Text = "신청인",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalTextAlignment = TextAlignment.Center
            };
            applicantCaption.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            signGrid.Children.Add(applicantCaption, 0, 0);

            L_Name = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            signGrid.Children.Add(L_Name, 1, 3, 0, 1);

            L_Sign = new Label
            {
                Text = "( 서명 또는 인 )",
                BackgroundColor = Color.Yellow,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.LightGray,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_Sign.SetDynamicResource(Label.FontSizeProperty, "dFontSize");
            signGrid.Children.Add(L_Sign, 3, 5, 0, 1);

            I_Sign = new Image
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0)
            };
            var signTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            signTap.Tapped += Tapped_Sign;
            I_Sign.GestureRecognizers.Add(signTap);
            signGrid.Children.Add(I_Sign, 3, 5, 0, 1);

            signStack.Children.Add(signGrid);
            signFrame.Content = signStack;
            formGrid.Children.Add(signFrame, 1, 12, 24, 25);

            formStack.Children.Add(formGrid);
            formFrame.Content = formStack;
            pageGrid.Children.Add(formFrame, 0, 2, 1, 2);

            rootStack.Children.Add(pageGrid);
            Content = rootStack;
        }
    }
}
