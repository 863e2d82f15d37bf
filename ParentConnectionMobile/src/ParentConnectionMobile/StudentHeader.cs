/*
 * Builds a vertical header for one student with up to three labels: an optional title, the
 * student's name, and a school/district line. The header copies the name label's background
 * colour. It takes its padding from AppStyle and uses the top padding as the spacing between
 * labels.
 */
using Telranix.Grades;
using System;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    public class StudentHeader : StackLayout
    {
        public StudentHeader(Student student)
        {
            Init(student, "");
        }

        public StudentHeader(Student student, string title)
        {
            Init(student, title);
        }

        private void Init(Student student, string title)
        {
            Thickness padding = AppStyle.StudentHeaderPadding;
            Orientation = StackOrientation.Vertical;
            // A null or empty title adds no title label, which is what the one-argument
            // constructor gets.
            if (!string.IsNullOrEmpty(title))
            {
                Label titleLabel = AppStyle.TextLabel(LabelStyle.StudentHeaderTitle, title);
                Children.Add(titleLabel);
            }

            Label nameLabel = AppStyle.TextLabel(LabelStyle.StudentName, student.Name.ToString());
            Children.Add(nameLabel);

            // Shows the school alone when there is no district, and the district alone when there
            // is no school. When both exist, they are joined as "school, district" unless the
            // district matches the school name or starts with it, ignoring case. For example,
            // school "Oak" with district "Oak District" shows only "Oak District", while school
            // "Oak" with district "Pine" shows "Oak, Pine". When both are empty, no label is
            // added.
            string subText = "";
            if (string.IsNullOrEmpty(student.DistrictName))
                subText = student.SchoolName;
            else if (!string.IsNullOrEmpty(student.SchoolName))
            {
                if ((string.Compare(student.DistrictName, student.SchoolName, true) != 0) && (!student.DistrictName.StartsWith(student.SchoolName, StringComparison.OrdinalIgnoreCase)))
                    subText = student.SchoolName + ", " + student.DistrictName;
                else
                    subText = student.DistrictName;
            }
            else
                subText = student.DistrictName;

            if (!string.IsNullOrEmpty(subText))
            {
                Label schoolLabel = AppStyle.TextLabel(LabelStyle.SubDetails, subText);
                Children.Add(schoolLabel);
            }

            // The whole header takes the name label's background so the strip looks continuous,
            // and it reuses the top padding as the gap between labels.
            BackgroundColor = nameLabel.BackgroundColor;
            Padding = padding;
            Spacing = padding.Top;
        }
    }
}
