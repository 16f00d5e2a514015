namespace MessengerFrontend.Data {
}
