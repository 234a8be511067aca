/*
 * Windows Forms error dialog that shows the message passed as its first argument (otherwise the
 * resource text), restores itself from minimized on load, and closes on its button.
 */
namespace Cysaren.WebAccess.Mvc.CustomSetup;

using System;
using System.ComponentModel;
using System.Windows.Forms;

   public class NET45Error : BaseForm
   {
      private IContainer components;
      private Button bttnApply;
      private PictureBox pictureBox1;
      private Label ErrorMessage;

      public NET45Error(string[] args)
      {
         InitializeComponent();

         // Only the first element is read, so an empty array throws, and a null first element
         // keeps the resource text.
         if (args[0] is not null)
         {
            ErrorMessage.Text = args[0];
         }
      }

      private void NET45Error_Load(object sender, EventArgs e)
      {
         WindowState = FormWindowState.Minimized;
         Show();
         WindowState = FormWindowState.Normal;
      }

      private void bttnApply_Click(object sender, EventArgs e)
      {
         Close();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && components is not null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Control text and layout come from the form's resources, not from code.
      /// </summary>
      private void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(NET45Error));
         bttnApply = new Button();
         pictureBox1 = new PictureBox();
         ErrorMessage = new Label();
         ((ISupportInitialize)pictureBox1).BeginInit();
         SuspendLayout();

         resources.ApplyResources(bttnApply, "bttnApply");
         bttnApply.Name = "bttnApply";
         bttnApply.UseVisualStyleBackColor = true;
         bttnApply.Click += new EventHandler(bttnApply_Click);

         resources.ApplyResources(pictureBox1, "pictureBox1");
         pictureBox1.Name = "pictureBox1";
         pictureBox1.TabStop = false;

         resources.ApplyResources(ErrorMessage, "ErrorMessage");
         ErrorMessage.Name = "ErrorMessage";

         resources.ApplyResources(this, "$this");
         AutoScaleMode = AutoScaleMode.Font;
         Controls.Add(ErrorMessage);
         Controls.Add(pictureBox1);
         Controls.Add(bttnApply);
         Name = "NET45Error";
         Load += new EventHandler(NET45Error_Load);
         ((ISupportInitialize)pictureBox1).EndInit();
         ResumeLayout(false);
      }
   }
