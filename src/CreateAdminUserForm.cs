/*
 * Checks a user name and a password entered twice, then inserts one row with a parameterised
 * command over a connection opened just for that insert. On success it reports and closes; on any
 * exception it shows the message and stays open for another try.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using WeltaZo.Setup.Database.Import;

namespace WeltaZo.Setup.Database
{
	/// <summary>
	/// Asks for a user name and a password entered twice, and writes one active user to rstUsers.
	/// The password is stored as entered.
	/// </summary>
	public class CreateAdminUserForm : ImportForm
	{
		protected TextBox UserName;
		protected TextBox Password;
		protected TextBox ConfirmPassword;
		protected Button CreateUser;
		protected Button CloseForm;

		public CreateAdminUserForm(string connectionString) : base(connectionString)
		{
			InitializeComponent();
		}

		private void CreateUser_Click(object sender, EventArgs e)
		{
			// The name is trimmed, so a name of only spaces is refused, and the same trimmed value
			// is what gets stored.
			if (UserName.Text.Trim().Length == 0)
			{
				MessageBoxLauncher.Show(this, "A user name is required", this.Text);
				return;
			}
			// The passwords are compared untrimmed, so a trailing space must be typed in both
			// boxes for them to match.
			if (Password.Text.Length == 0 || Password.Text != ConfirmPassword.Text)
			{
				MessageBoxLauncher.Show(this, "The passwords are empty or do not match", this.Text);
				return;
			}
			try
			{
				using (var connection = new SqlConnection(this.connectionString))
				using (var command = new SqlCommand("insert into rstUsers (UserName, Password, Active) values (@userName, @password, 1)", connection))
				{
					command.Parameters.AddWithValue("@userName", UserName.Text.Trim());
					command.Parameters.AddWithValue("@password", Password.Text);
					connection.Open();
					command.ExecuteNonQuery();
				}
				MessageBoxLauncher.Show(this, "User created", this.Text);
				this.Close();
			}
			catch (Exception ex)
			{
				MessageBoxLauncher.Show(this, ex.Message, this.Text + " Error");
			}
		}

		private void InitializeComponent()
		{
			this.UserName = new TextBox { Location = new System.Drawing.Point(120, 15), Size = new System.Drawing.Size(200, 20), Name = "UserName" };
			this.Password = new TextBox { Location = new System.Drawing.Point(120, 45), Size = new System.Drawing.Size(200, 20), PasswordChar = '*', Name = "Password" };
			this.ConfirmPassword = new TextBox { Location = new System.Drawing.Point(120, 75), Size = new System.Drawing.Size(200, 20), PasswordChar = '*', Name = "ConfirmPassword" };
			this.CreateUser = new Button { Location = new System.Drawing.Point(164, 110), Size = new System.Drawing.Size(75, 23), Text = "C&reate", Name = "CreateUser" };
			this.CloseForm = new Button { Location = new System.Drawing.Point(245, 110), Size = new System.Drawing.Size(75, 23), Text = "&Close", Name = "CloseForm" };
			this.CreateUser.Click += this.CreateUser_Click;
			this.CloseForm.Click += (sender, e) => Close();
			this.ClientSize = new System.Drawing.Size(340, 145);
			this.Controls.AddRange(new Control[] {
				new Label { Location = new System.Drawing.Point(10, 19), AutoSize = true, Text = "User Name" }, this.UserName,
				new Label { Location = new System.Drawing.Point(10, 49), AutoSize = true, Text = "Password" }, this.Password,
				new Label { Location = new System.Drawing.Point(10, 79), AutoSize = true, Text = "Confirm Password" }, this.ConfirmPassword,
				this.CreateUser, this.CloseForm });
			this.AcceptButton = this.CreateUser;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateAdminUserForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Create admin user";
		}
	}
}
