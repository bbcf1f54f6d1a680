document.title = "smtp-mailer test page";
