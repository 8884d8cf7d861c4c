/*
 * Backs the inline reply box for a reddit comment. ReplyCommand posts non-blank text as a reply to
 * the wrapped Comment, passes the new comment to the supplied callback and hides the box.
 * CancelCommand only hides it.
 */
using Renranex.Lib;
using RedditSharp.Things;
using System;

namespace Renranex.Reddit
{
    public class CommentReply : NotifyBase
    {
        string text;
        bool isVisible;
        Comment comment;
        Action<Comment> addComment;

        public CommentReply(Comment comment, Action<Comment> addComment)
        {
            this.addComment = addComment;
            this.comment = comment;
            this.ReplyCommand = new RelayCommand(OnReplyCommand);
            this.CancelCommand = new RelayCommand(OnCancelCommand);
        }
        private void OnCancelCommand()
        {
            this.IsVisible = false;
        }

        private void OnReplyCommand()
        {
            // Empty or whitespace text does nothing, and the box stays visible.
            if (!String.IsNullOrWhiteSpace(this.Text))
            {
                // send reply to reddit here

                var newComment = this.comment.Reply(this.Text);
                // The reply's Body is set from the local text so the callback gets a comment that
                // can be displayed right away.
                newComment.Body = this.Text;
                addComment(newComment);
                 
                // Text is not cleared, so reopening the box shows the last reply text.
                this.IsVisible = false;
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.RaiseAndSet(ref this.text, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.RaiseAndSet(ref this.isVisible, value); 
            }
        }

        public RelayCommand ReplyCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
    }
}
